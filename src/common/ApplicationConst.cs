/*
 * Shared constants; the negative control numbers keep velocity, pitch and tempo apart from the
 * positive effect numbers.
 */
namespace Scorerol.common
{
    public class ApplicationConst
    {
        public const int FULL_NOTE_TIMING = 576;
        public const int VELOCITY_CONTROLL_NUMBER = -1;
        public const int PITCH_CONTROLL_NUMBER = -2;
        public const int TEMPO_CONTROLL_NUMBER = -3;
        public const int REDO_MAX_COUNT = 500;
        public const int REFRESH_TIME = 20;
        public const string FILE_SEPARATOR = "|";
    }
}
