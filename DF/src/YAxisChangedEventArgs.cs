/*
 * Carries which part of a Y axis changed: the bottom value or zoom for the first constructor, or a
 * single dragged marker for the second.
 */
using System;

namespace DF
{
    public class YAxisChangedEventArgs : EventArgs
    {
        protected bool mBottomValueChanged;
        protected bool mZoomChanged;

        protected bool mMarkerChanged;
        protected double mDeltaValue;
        protected YMarker mMarker;

        public YAxisChangedEventArgs(bool inValuePositionChanged, bool inZoomChanged)
        {
            mBottomValueChanged = inValuePositionChanged;
            mZoomChanged = inZoomChanged;
        }

        /// <summary>
        /// Only the marker flag is set here, so both the value-position flag and the zoom flag stay
        /// false.
        /// </summary>
        public YAxisChangedEventArgs(YMarker inChangingMarker)
        {
            mMarkerChanged = true;
            mMarker = inChangingMarker;
        }
    }
}
