using System;
using System.Xml.Serialization;

namespace RenbeTor.Helpers.Common
{
    /// <summary>
    /// Вспомогательный класс дя синхронизации.
    /// </summary>
    public class IntegrationObject
    {
        /// <summary>
        /// Backing fields for the XML-serialized Caption and Parameter.
        /// </summary>
        private string caption;
        private int parameter;

        /// <summary>
        /// Для serialize создает экземпляр класса.
        /// </summary>
        public IntegrationObject()
        {
           
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="IntegrationObject"/> class.
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <param name="parameter">The parameter.</param>
        public IntegrationObject(string caption, int parameter)
        {
            // The caption is stored as given, and a null caption is allowed.
            this.caption = caption;
            this.parameter = parameter;
        }

        /// <summary>
        /// Возвращает строковое представление объекта
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // List controls show the caption as the item text. A null caption returns null.
            return Caption;
        }


        /// <summary>
        /// Gets or sets the parameter.
        /// </summary>
        /// <value>
        /// The parameter.
        /// </value>
        [XmlElement("Parameter")]
        public int Parameter
        {
            // XmlElement fixes the element names, so renaming the properties keeps saved files
            // readable.
            get { return parameter; }
            set { parameter = value; }
        }

        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        /// <value>
        /// The caption.
        /// </value>
        [XmlElement("Caption")]
        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }
    }
}
