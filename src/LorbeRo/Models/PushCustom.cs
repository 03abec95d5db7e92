namespace LorbeRo.Models
{
    /// <summary>
    /// The "my" payload of a push: what happened, to which task, and whether to speak the text.
    /// </summary>
    public class PushCustom
    {
        public PushCustomAction Action { get; set; }
        public int? TASKID { get; set; }
        public bool DoSpeak { get; set; }
        public string SPEAK_LANGUAGE { get; set; }
        public string SPEAK_COUNTRY { get; set; }
    }
}
