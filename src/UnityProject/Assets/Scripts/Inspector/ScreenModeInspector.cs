/*
 * Binds a set of toggles to fixed screen-mode choices and raises OnChangeScreenMode with the
 * (mode, width) pair of the chosen toggle. The toggle manager is created in Awake, so Select must
 * not be called before then.
 */
using System;
using System.Linq;
using BreakFast;
using UnityEngine;
using UnityEngine.UI;

public class ScreenModeInspector : MonoBehaviour
    {
        [SerializeField] Toggle[] toggles = Array.Empty<Toggle>();
        public const int DEFAULT_SCREEN_WIDTH = 800;
        private ToggleManager<(ScreenMode type, int width)> toggleManager;
        
        /// <summary>
        /// Both MaxWidth entries carry an explicit width, while Auto and Full carry
        /// DEFAULT_SCREEN_WIDTH, so the width matters for choosing between the two MaxWidth
        /// options.
        /// </summary>
        static readonly (ScreenMode type, int width)[] modes = {
            (ScreenMode.MaxWidth, 800),
            (ScreenMode.MaxWidth, 1280),
            (ScreenMode.Auto, DEFAULT_SCREEN_WIDTH),
            (ScreenMode.Full, DEFAULT_SCREEN_WIDTH)
        };

        public event Action<(ScreenMode type, int width)> OnChangeScreenMode;

        public void Select((ScreenMode type, int width) screenMode)
        {
            toggleManager.Select(screenMode);
        }

        void OnSelectedScreenMode((ScreenMode type, int width) screenMode)
        {
            // The null check lets a selection happen with no listeners attached.
            OnChangeScreenMode?.Invoke(screenMode);
        }

        void Awake()
        {
            toggleManager = new ToggleManager<(ScreenMode type, int width)>(toggles.ToList(), modes);
            toggleManager.OnToggleSelected += OnSelectedScreenMode;
        }
    }
