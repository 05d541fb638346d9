/*
 * Describes one collection filter switch and works out whether it matches the page being served.
 * The constructors fix the data. CurrentURL and IsSelected are recomputed from the current request
 * on every read, so both need a live HttpContext.
 */
using DraririxKernel.Extensions;
using System.Web;

namespace Now.Web.Models
{
    /// <summary>
    /// Модель для фильтра коллекции
    /// </summary>
    public class SwitcherModel
    {
        public SwitcherModel(string name, string url, string filter)
        {
            Name = name;
            Url = url;
            Filter = filter;
            IsDefault = false;
        }

        /// <summary>
        /// Runs the three-argument constructor first, which sets IsDefault to false, then overrides
        /// it.
        /// </summary>
        public SwitcherModel(string name, string url, string filter, bool isDefault) : this(name, url, filter)
        {
            IsDefault = isDefault;
        }

        /// <summary>
        /// Название
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Ссылка
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Фильтрация
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// по умолчанию
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// Возвращает путь текущей страницы
        /// </summary>
        public string CurrentURL
        {
            get
            {
                // AbsolutePath has no host or query string, and Url is compared against this bare
                // path.
                return HttpContext.Current.Request.Url.AbsolutePath;
            }
        }

        /// <summary>
        /// Проверяет, выбранна ли коллекция на данный момент
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return CurrentURL.IsIgnoreCaseEqual(this.Url);
            }
        }
    }
}
