/*
 * String constants naming the kinds of input field; as const, their values are copied into every
 * place that uses them.
 */
namespace PatientManager.Models
{
    public static class TypesChamp
    {
        public const string Number = "Number";
        public const string Text = "Text";
        public const string TextArea = "TextArea";
        public const string Date = "Date";
        public const string ComboBox = "ComboBox";
        public const string CheckBox = "CheckBox";
    }
}
