/*
 * Scene-persistent registry that returns the ThemeBook for a ThemeType. The first Theme to wake
 * becomes the shared instance, and later copies destroy themselves.
 */
using System.Linq;
using UnityEngine;

namespace BreakFast
{
    public class Theme : MonoBehaviour
    {
        [SerializeField] private ThemeBook[] themeBooks = new ThemeBook[0];
        [SerializeField] private ThemeBook defaultThemeBook;

        private static Theme instance;

        public static ThemeBook GetTheme(ThemeType themeType)
        {
            // The first book with a matching type wins. With no match, including an empty array,
            // an error is logged and defaultThemeBook is returned. instance must already exist, or
            // this throws.
            ThemeBook themeBook = instance.themeBooks.Where(theme => theme.GetThemeType() == themeType).FirstOrDefault();
            if (themeBook == null)
            {
                Debug.LogError("[Theme] Theme not found.");
                return instance.defaultThemeBook;
            }

            return themeBook;
        }

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
