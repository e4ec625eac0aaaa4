/*
 * Static entry point that forwards touch queries and injected touch events to the touch state of
 * one primary window, plus a capabilities struct whose flags start out false.
 */
using OpenTK;

namespace LordaRel.C2D
{
    public static class TouchPanel
    {
        /// <summary>
        /// Must be assigned before any other member of this class is called, because each of them
        /// dereferences it.
        /// </summary>
        internal static GameWindow PrimaryWindow;

        public static TouchCollection GetState()
        {
            TouchCollection retval = PrimaryWindow.TouchPanelState.GetState();
            return retval;
        }
        /// <summary>
        /// Unlike the parameterless overload, this returns the window's state object itself rather
        /// than a collection read from it.
        /// </summary>
        public static TouchPanelState GetState(GameWindow window)
        {
            TouchPanelState tps = window.TouchPanelState;
            return tps;
        }
        public static TouchPanelCapabilities GetCapabilities()
        {
            return PrimaryWindow.TouchPanelState.GetCapabilities();
        }


        //add events
        internal static void AddEvent(int id, TouchLocationState state, Vector2 position)
        {
            AddEvent(id, state, position, false);
        }
        internal static void AddEvent(int id, TouchLocationState state, Vector2 position, bool isMouse)
        {
            TouchPanel.PrimaryWindow.TouchPanelState.AddEvent(id, state, position, isMouse);
        }

    }

    public struct TouchPanelCapabilities
    {
        bool hasPressure;
        bool isConnected;
        int maximumTouchCount;

        bool initialized;

        /// <summary>
        /// Only the first call has any effect, and maximumTouchCount is never assigned here, so it
        /// keeps its default of zero.
        /// </summary>
        internal void Initialize()
        {
            if (!initialized)
            {
                this.initialized = true;
                this.hasPressure = false;
                this.isConnected = false;
            }
        }
        public bool HasPressure { get { return hasPressure; } }
        public bool IsConnected { get { return isConnected; } }
        public int MaximumTouchCount { get { return maximumTouchCount; } }
    }

}
