/*
 * Finds a face and its features in a BGR image using five Haar cascades loaded from fixed relative
 * paths at construction. CheckFacialFeatures searches for the face first and, only when one is
 * found, searches for the eyes, nose and mouth. It stores each result in a FacialFeatureInfo that
 * callers read through the properties. Each search keeps only the first detection, or
 * Rectangle.Empty when there is none. Dispose releases the cascades, while the five info objects
 * are reused across calls.
 */
using System;
using Emgu.CV;
using Emgu.CV.Structure;
using System.Drawing;
using Emgu.CV.CvEnum;

namespace Ixveren.AdvImageCaptureLib
{
    internal class FaceDetector : IDisposable
    {
        HaarCascade cascadeFace;
        HaarCascade cascadeLeftEye;
        HaarCascade cascadeRightEye;
        HaarCascade cascadeNose;
        HaarCascade cascadeMouth;

        FacialFeatureInfo face = new FacialFeatureInfo(FacialFeatureType.Face);
        FacialFeatureInfo leftEye = new FacialFeatureInfo(FacialFeatureType.LeftEye);
        FacialFeatureInfo rightEye = new FacialFeatureInfo(FacialFeatureType.RightEye);
        FacialFeatureInfo nose = new FacialFeatureInfo(FacialFeatureType.Nose);
        FacialFeatureInfo mouth = new FacialFeatureInfo(FacialFeatureType.Mouth);

        /// <summary>
        /// The paths are relative, so they resolve against the process's current directory, and
        /// each load throws if its file is missing.
        /// </summary>
        internal FaceDetector()
        {
            cascadeFace = new HaarCascade("HaarCascades/face.xml");
            cascadeLeftEye = new HaarCascade("HaarCascades/lefteye.xml");
            cascadeRightEye = new HaarCascade("HaarCascades/righteye.xml");
            cascadeNose = new HaarCascade("HaarCascades/nose.xml");
            cascadeMouth = new HaarCascade("HaarCascades/mouth.xml");
        }

        public FacialFeatureInfo Face
        {
            get { return face; }
        }
              
        public FacialFeatureInfo LeftEye
        {
            get { return leftEye; }
        }

        public FacialFeatureInfo RightEye
        {
            get { return rightEye; }
        }
        public FacialFeatureInfo Nose
        {
            get { return nose; }
        }
        public FacialFeatureInfo Mouth
        {
            get { return mouth; }
        }

        internal void CheckFacialFeatures(Image<Bgr, Byte> image)
        {
            Face.ClipRegion = DetectFeature(image, cascadeFace);
            if (Face.IsFound)
            {
                // The feature searches run over the whole image, not only inside the detected face
                // rectangle.
                LeftEye.ClipRegion = DetectFeature(image, cascadeLeftEye);
                RightEye.ClipRegion = DetectFeature(image, cascadeRightEye);
                Nose.ClipRegion = DetectFeature(image, cascadeNose);
                Mouth.ClipRegion = DetectFeature(image, cascadeMouth);
            }
        }

        /// <summary>
        /// Runs only the face cascade and leaves the stored Face info untouched.
        /// </summary>
        internal bool HasFace(Image<Bgr, Byte> image)
        {
            return DetectFeature(image, cascadeFace) != Rectangle.Empty;
        }

        private Rectangle DetectFeature(Image<Bgr, Byte> image, HaarCascade haarCascade)
        {
            // The minimum search window is one eighth of each image dimension, truncated. For
            // example, a 640x480 image gives an 80x60 window, so smaller matches are not reported.
            var w = (double)image.Width / 8;
            var h = (double)image.Height / 8;
            MCvAvgComp[][] detectedRegions = image.DetectHaarCascade(haarCascade, 1.4/*scaleFactor*/, 4/*minNeighbors*/, Emgu.CV.CvEnum.HAAR_DETECTION_TYPE.DO_CANNY_PRUNING, new Size((int)w, (int)h));
            return GetClipRegion(detectedRegions);
        }

        private Rectangle GetClipRegion(MCvAvgComp[][] detectedRegions)
        {
            // Only the first detection of the first channel is used, in whatever order
            // DetectHaarCascade returns them.
            if (detectedRegions != null && detectedRegions.Length > 0)
                if (detectedRegions[0] != null && detectedRegions[0].Length > 0)
                    return detectedRegions[0][0].rect;

            return Rectangle.Empty;
        }

        public void Dispose()
        {
            Utils.Dispose(cascadeFace, cascadeLeftEye, cascadeRightEye, cascadeNose, cascadeMouth);
        }
    }
}
