using Emgu.CV;
using Emgu.CV.Structure;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Ixveren.AdvImageCaptureLib
{
    /// <summary>
    /// Represents a photograph with face detection details
    /// </summary>
    public class PhotoInfo : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the PhotoInfo class with the given raw photograph
        /// </summary>
        public PhotoInfo(Bitmap photo)
        {
            // The Emgu image is only a working copy for detection; LoadFromCvImage keeps its own
            // bitmap via ToBitmap, so disposing this wrapper here does not touch the stored photo.
            using (Image<Bgr, byte> image = new Image<Bgr, byte>(photo))
            {
                LoadFromCvImage(image);
            }
        }
        /// <summary>
        /// Initializes a new instance of the PhotoInfo class with the given Emgu CV Image
        /// </summary>
        internal PhotoInfo(Image<Bgr, byte> image)
        {
            LoadFromCvImage(image);
        }
        /// <summary>
        /// Runs detection before copying results, so each feature field holds what the detector
        /// found for this image; the field initialisers below remain only if detection leaves a
        /// feature unset.
        /// </summary>
        private void LoadFromCvImage(Image<Bgr, byte> image)
        {
            using (FaceDetector fd = new FaceDetector())
            {
                fd.CheckFacialFeatures(image);

                // Taken from the detection image rather than the caller's bitmap, so Photo and the
                // feature details describe the same pixels.
                this.photo = image.ToBitmap();
                this.face = fd.Face;
                this.leftEye = fd.LeftEye;
                this.rightEye = fd.RightEye;
                this.nose = fd.Nose;
                this.mouth = fd.Mouth;
            }
        }

        #region Local Members

        /// <summary>
        /// Gets the underlying photo image
        /// </summary>
        public Bitmap Photo
        {
            get
            {
                return this.photo;
            }
        }

        /// <summary>
        /// Gets the photo image as a byte array
        /// </summary>
        public byte[] ImageBuffer
        {
            get
            {
                byte[] imageBuffer = null;

                // Returns null rather than an empty array when there is no photo.
                if (this.photo != null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Re-encodes as JPEG on every read, so each call allocates a new buffer
                        // and repeated reads can differ slightly from the source pixels.
                        this.photo.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);

                        imageBuffer = ms.ToArray();
                    }
                }

                return imageBuffer;
            }
        }

        /// <summary>
        /// Gets the score of this photo based on the level of facial features detected in it.
        /// </summary>
        public int Score
        {
            get
            {
                // Ranges 0 to 5: one point for the face, then one per eye, nose and mouth.
                // Features only count when the face is found, so a photo with eyes but no face
                // scores 0; a face with both eyes and a mouth scores 4.
                int score = 0;

                if (this.Face.IsFound)
                {
                    score++;

                    if (this.LeftEye.IsFound) score++;
                    if (this.RightEye.IsFound) score++;
                    if (this.Nose.IsFound) score++;
                    if (this.Mouth.IsFound) score++;
                }

                return score;
            }
        }

        /// <summary>
        /// Gets the width of the underlying photo
        /// </summary>
        public int Width
        {
            get
            {
                // Throws if the photo is null, unlike ImageBuffer, which checks for it.
                return this.Photo.Width;
            }
        }
        /// <summary>
        /// Gets the height of the underlying photo
        /// </summary>
        public int Height
        {
            get
            {
                return this.Photo.Height;
            }
        }

        private Bitmap photo;

        /// <summary>
        /// Gets the Face related details from this photograph
        /// </summary>
        public FacialFeatureInfo Face
        {
            get
            {
                return this.face;
            }
        }
        /// <summary>
        /// Gets the Left Eye related details from this photograph
        /// </summary>
        public FacialFeatureInfo LeftEye
        {
            get
            {
                return this.leftEye;
            }
        }
        /// <summary>
        /// Gets the Right Eye related details from this photograph
        /// </summary>
        public FacialFeatureInfo RightEye
        {
            get
            {
                return this.rightEye;
            }
        }
        /// <summary>
        /// Gets the Nose related details from this photograph
        /// </summary>
        public FacialFeatureInfo Nose
        {
            get
            {
                return this.nose;
            }
        }
        /// <summary>
        /// Gets the Mouth related details from this photograph
        /// </summary>
        public FacialFeatureInfo Mouth
        {
            get
            {
                return this.mouth;
            }
        }

        #endregion
        /// <summary>
        /// Defaults so each feature property is non-null and reports its own type even before
        /// detection fills it.
        /// </summary>
        FacialFeatureInfo face = new FacialFeatureInfo(FacialFeatureType.Face);
        FacialFeatureInfo leftEye = new FacialFeatureInfo( FacialFeatureType.LeftEye );
        FacialFeatureInfo rightEye = new FacialFeatureInfo( FacialFeatureType.RightEye );
        FacialFeatureInfo nose = new FacialFeatureInfo( FacialFeatureType.Nose );
        FacialFeatureInfo mouth = new FacialFeatureInfo( FacialFeatureType.Mouth );

        #region IDisposable Members

        /// <summary>
        /// Only the bitmap is released; the feature details are left as they are.
        /// </summary>
        public void Dispose()
        {
            Utils.Dispose( this.Photo );
        }

        #endregion
    }

}
