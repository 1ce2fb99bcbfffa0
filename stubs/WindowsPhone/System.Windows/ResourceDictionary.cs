// Stand-in for the Windows Phone 8 SDK: System.Windows.ResourceDictionary, resources by key.
using System.Collections.Generic;

namespace System.Windows
{
    public class ResourceDictionary : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object value; return TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }

        public bool Contains(object key)
        {
            return ContainsKey(key);
        }
    }
}
