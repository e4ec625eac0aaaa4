/*
 * Base for gesture handlers: it keeps a state and an Enabled flag, which starts true, and gives
 * empty touch callbacks that subclasses override to react to touches.
 */
using LordaRel.IOSLib;
using System.Collections.Generic;

namespace LordaRel.IOSLib
{
    public class MGesture
    {
        MGestureState _state;
        public MGesture()
        {
            Enabled = true;
        }
        /// <summary>
        /// Subclasses may override this; the base only reads and writes _state.
        /// </summary>
        public virtual MGestureState State
        {
            get { return _state; }
            set { _state = value; }
        }
        public bool Enabled;

        public virtual void TouchBegan(MTouch touch, double timestamp) { }
        public virtual void TouchMoved(MTouch touch, double timestamp) { }
        public virtual void TouchEnded(MTouch touch, double timestamp) { }
        /// <summary>
        /// Always 1 here, however many touches arrive.
        /// </summary>
        public int NumberOfTouches
        {
            get { return 1; }
        }
        List<MTouch> tracking_touches;
        public bool wanted = false;
    }
}
