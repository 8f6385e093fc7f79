// Replacement for DOTween (DG.Tweening): the ease, loop, path and rotate options the game names.
namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InOutSine,
        OutQuad,
        InOutQuad,
        InExpo,
        OutBack
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum PathType
    {
        Linear,
        CatmullRom
    }

    public enum PathMode
    {
        Full3D
    }

    public enum RotateMode
    {
        Fast
    }
}
