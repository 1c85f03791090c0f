/*
 * Base for models: an identifier plus delete and change flags.
 */
namespace RenbeTor.Models
{
    public abstract class BaseModel
    {
        public int ID { get; set; }

        public bool IsDelete { get; set; }

        public bool IsChange { get; set; }
    }
}
