/*
 * Play passes the byte stream to a private method through delegate BeginInvoke, so the call
 * returns without waiting for it.
 */
namespace Scorerol.wave
{
    using System.Windows;

    public class NAudioPlayer
    {
        private delegate void invokeAsync(byte[] stream);

        public void Play(byte[] stream)
        {
            invokeAsync invoker = new invokeAsync (play);
            invoker.BeginInvoke (stream, null, this);
        }

        private void play(byte[] stream)
        {
        }
    }
}
