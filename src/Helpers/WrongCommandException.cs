/*
 * An IOException whose Message returns exactly the text passed to the constructor, in place of the
 * base message.
 */
using System.IO;
using Telbebex.Framework.Core.Translation;

namespace RenbeTor.Helpers
{
    public class WrongCommandException : IOException
    {
        private string message;

        public override string Message
        {
            get { return message; }
        }

        public WrongCommandException(string message)
        {
            this.message = message;
        }
    }
}
