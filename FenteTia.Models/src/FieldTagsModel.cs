/*
 * A tag with its value held both as a string and as an untyped object.
 */
namespace FenteTia.Models
{
    using System.ComponentModel.DataAnnotations;

    public class FieldTagsModel
    {
        public string Tag { get; set; }

        public string Value { get; set; }

        public object ValueObject { get; set; }
    }
}
