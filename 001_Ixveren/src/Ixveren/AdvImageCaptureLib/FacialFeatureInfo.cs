/*
 * Holds the detection result for one facial feature: its fixed type, the detected rectangle and a
 * found flag derived from that rectangle. The type is set once in the constructor. It selects a
 * display caption and a placeholder image from the project resources for use when the feature is
 * missing.
 */
using System.Drawing;
using Ixveren.AdvImageCaptureLib.Properties;

namespace Ixveren.AdvImageCaptureLib
{
    public class FacialFeatureInfo
    {
        FacialFeatureType featureType;
        Rectangle clipRegion;
        /// <summary>
        /// Kept in step with clipRegion by its setter, and false until a non-empty region is
        /// assigned.
        /// </summary>
        bool isFound = false;

        public FacialFeatureInfo(FacialFeatureType _featureType)
        {
            FeatureType = _featureType;
        }

        public FacialFeatureType FeatureType
        {
            get { return featureType; }
            private set { featureType = value; }
        }

        public string Caption
        {
            get
            {
                // Any type outside the five handled cases yields an empty caption.
                string s = string.Empty;
                switch (FeatureType)
                {
                    case FacialFeatureType.Face:
                        s = "Face";
                        break;
                    case FacialFeatureType.LeftEye:
                        s = "Left Eye";
                        break;
                    case FacialFeatureType.RightEye:
                        s = "Right Eye";
                        break;
                    case FacialFeatureType.Nose:
                        s = "Nose";
                        break;
                    case FacialFeatureType.Mouth:
                        s = "Mouth";
                        break;
                }
                return s;
            }
        }

        public bool IsFound
        {
            get { return isFound; }
        }

        public Rectangle ClipRegion
        {
            get { return clipRegion; }
            // A non-empty region means found; Rectangle.Empty means not found.
            set
            {
                clipRegion = value;
                // Assigning Rectangle.Empty again clears the flag, so a later failed search resets
                // a feature that was found before.
                isFound = clipRegion != Rectangle.Empty;
            }
        }

        public Image FeatureNotFoundImage
        {
            get
            {
                // Returns null for a type outside the five cases. The image does not depend on
                // IsFound, so callers decide when to show it.
                Image img = null;
                switch (FeatureType)
                {
                    case FacialFeatureType.Face:
                        img = Resources.FaceNotFound;
                        break;
                    case FacialFeatureType.LeftEye:
                        img = Resources.LeftEyeNotFound;
                        break;
                    case FacialFeatureType.RightEye:
                        img = Resources.RightEyeNotFound;
                        break;
                    case FacialFeatureType.Nose:
                        img = Resources.NoseNotFound;
                        break;
                    case FacialFeatureType.Mouth:
                        img = Resources.MouthNotFound;
                        break;
                }
                return img;
            }
        }
    }
}
