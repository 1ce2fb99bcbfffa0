// Stand-in for the Windows Phone 8 SDK: System.Windows.Markup.ContentPropertyAttribute, which names the property that
// a XAML element's children fill.
namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
