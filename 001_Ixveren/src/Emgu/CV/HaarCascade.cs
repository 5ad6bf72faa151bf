/*
 * Loads a native Haar classifier cascade from a file and owns its pointer: the constructor checks
 * that the file exists before loading it, and disposal releases the cascade.
 */
using System;
using Emgu.CV.Structure;
using Emgu.CV;
using Emgu.CV.CvEnum;

namespace Emgu.CV
{
    public class HaarCascade : Emgu.Util.UnmanagedObject
    {
        public HaarCascade(String fileName)
        {
            System.IO.FileInfo file = new System.IO.FileInfo(fileName);
            if (!file.Exists)
                throw new System.IO.FileNotFoundException("File Not Found", file.FullName);
            _ptr = CvInvoke.cvLoad(file.FullName, System.IntPtr.Zero, null, System.IntPtr.Zero);

            // A zero pointer means the load failed, so construction throws instead of leaving an
            // unusable object.
            if (_ptr == System.IntPtr.Zero)
            {
                throw new NullReferenceException(String.Format("Fail to create HaarCascade object: {0}", file.FullName));
            }
        }

        protected override void DisposeObject()
        {
            CvInvoke.cvReleaseHaarClassifierCascade(ref _ptr);
        }
    }

}
