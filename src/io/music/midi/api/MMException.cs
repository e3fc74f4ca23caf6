/*
 * Exception for multimedia errors; the parameterless constructor supplies a fixed default message.
 */
namespace Scorerol.io.music.midi.api
{
    using System;

    public class MMException : Exception {

        public MMException() : base("マルチメディアエラーが発生しました。") {
        }

        public MMException(string message) : base(message) {
        }

    }
}
