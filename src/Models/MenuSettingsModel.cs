/*
 * Plain data for one main-window menu entry: role, name, class name and a hidden flag.
 */
namespace Now.Web.Models
{
    /// <summary>
    /// Модель для меню основного окна
    /// </summary>
    public class MenuSettingsModel
    {
        public string Role { get; set; }

        public string Name { get; set; }

        public string ClassName { get; set; }

        public bool Hidden { get; set; }
    }
}
