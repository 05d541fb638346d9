using System;
using System.Collections.Generic;
using System.IO;
using DraririxKernel;
using DraririxKernel.Extensions;
using Now.Web;
using Now.Web.Models;

namespace Now.Business
{
    /// <summary>
    /// The menus, read from the menu settings file menu.json of the data folder: MainMenu, a list
    /// of items, and LeftMenus, the items of each "controller/view" path.
    /// </summary>
    public class ApiWorkflow
    {
        private class MenuSettings
        {
            public List<MenuSettingsModel> MainMenu { get; set; }

            public Dictionary<string, List<MenuSettingsModel>> LeftMenus { get; set; }
        }

        private static readonly Lazy<ApiWorkflow> _instance = new Lazy<ApiWorkflow>(() => new ApiWorkflow());

        public static ApiWorkflow Instance { get { return _instance.Value; } }

        private static MenuSettings ReadSettings()
        {
            return File.ReadAllText(Path.Combine(NowWebConfig.DataFolder(DraririxConfig.AppSettings), "menu.json"))
                .DeserializeFromJson<MenuSettings>();
        }

        public List<MenuSettingsModel> GetMainMenu()
        {
            return ReadSettings().MainMenu;
        }

        /// <summary>
        /// The left menu of a "controller/view" path, in any letter case; empty for a path without one.
        /// </summary>
        public List<MenuSettingsModel> GetLeftMenu(string viewPath)
        {
            var menus = new Dictionary<string, List<MenuSettingsModel>>(ReadSettings().LeftMenus, StringComparer.OrdinalIgnoreCase);
            List<MenuSettingsModel> menu;
            return menus.TryGetValue(viewPath, out menu) ? menu : new List<MenuSettingsModel>();
        }
    }
}
