/*
 * Marks a property with its column position in a CSV record and an optional transform string; the
 * shorter constructors fill in position 0 and an empty transform.
 */
using System;

namespace RenbeTor.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public class CSVPositionAttribute: Attribute
    {
        public CSVPositionAttribute(int position, string dataTransform)
        {
            this.Position = position;
            this.DataTransform = dataTransform;
        }

        public CSVPositionAttribute(int position):this(position, string.Empty)
        {
        }

        /// <summary>
        /// With no arguments the position is 0, the same as an explicit CSVPosition(0).
        /// </summary>
        public CSVPositionAttribute():this(0)
        {

        }

        public int Position
        { get; set; }

        public string DataTransform
        { get; set; }
    }
}
