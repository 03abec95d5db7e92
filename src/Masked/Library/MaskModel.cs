/*
 * Holds two plain data types: a masking rule with a start, an end and a mask string, and a
 * selection range with optional text.
 */
using Xamarin.Forms;
using Newtonsoft.Json;

namespace Masked.Library
{
    public class MaskRules 
    {
        public MaskRules()
        {
            
        }

        /// <summary>
        /// rule start
        /// </summary>
        public short Start { get; set; }
        /// <summary>
        /// rule end
        /// </summary>
        public short End { get; set; }
        /// <summary>
        /// mask for rule
        /// </summary>
        public string Mask { get; set; }
    }

    public class SelectionPoint
    {
        public SelectionPoint(int start, int end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// The one-argument form sets End to -1 to mark a selection with no end. Text stays null
        /// until it is assigned.
        /// </summary>
        public SelectionPoint(int start)
        {
            Start = start;
            End = -1;
        }


        public int Start { get; set; }
        public int End { get; set; }
        public string Text { get; set; }
    }
}
