/*
 * Holds fixed Russian captions for the main menu entries, plus small role and grant types whose
 * ToString gives display text.
 */
namespace TaltaRex.Models
{
    public class MenuItemNames
    {
        public MenuItemNames()
        {
        }
        public static string ItemName_Tasks = "Задания";
        public static string ItemName_Help = "Справка";
        public static string ItemName_About = "О приложении";
    }

    public class ROLE
    {
        public int? ID { get; set; }
        public string CODE { get; set; }
        public string NAME { get; set; }
        public override string ToString()
        {
            return NAME;
        }
    }

    public class GRANT
    {
        public string MODNAME { get; set; }
        public string GRANTNAME { get; set; }
        public override string ToString()
        {
            // Joins both names with a dot, so "Tasks" and "Edit" give "Tasks.Edit". A null part
            // becomes empty, giving ".Edit".
            return MODNAME + "." + GRANTNAME;
        }
    }
}
