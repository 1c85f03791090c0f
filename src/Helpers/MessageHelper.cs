/*
 * One queued SMS part: its final text and its destination number.
 */
namespace RenbeTor.Helpers
{
    public class MessageHelper
    {
        #region Properties

        public string Message { get; set; }

        public string Number { get; set; }

        #endregion
    }
}
