namespace Ixveren.AdvImageCaptureLib
{
    public enum FacialFeatureType
    {
        Face,
        LeftEye,
        RightEye,
        Nose,
        Mouth
    }
}
