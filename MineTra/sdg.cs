/*
 * Holds a picture carousel's state: current image, width and scale, move timing, d-pad and stick
 * speeds, and a zoom timer that runs up to Zoom_Timer_Max.
 */
namespace MineTra
{
    class sdg
    {
        public int Image;

        public int Width;
        public float Scale;

        public int Move_Duration;
        public int Move_Speed;
        public int Move_Amount;

        public int Duration_Max = 360;
        public int Speed_Dpad = 24;
        public int Speed_LS = 30;

        public float Zoom_Timer;
        public float Zoom_Timer_Max = 20;

        public bool Is_Zoomed;
    }
}
