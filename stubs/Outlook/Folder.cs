// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): Outlook is the host
// program and is not rebuilt. Folders, item collections and MAPI properties as plain objects; no COM.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The shape of Outlook's collections: Count, foreach, and an indexer that takes a 1-based
    /// position or, for named members, a name.
    /// </summary>
    public class StandInCollection<T> : IEnumerable<T>
    {
        protected readonly List<T> List = new List<T>();

        public int Count => List.Count;

        public T this[object index] => index is string name
            ? List.First(item => string.Equals(NameOf(item), name, StringComparison.OrdinalIgnoreCase))
            : List[Convert.ToInt32(index) - 1];

        /// <summary>The name an item is found by through the indexer; none by default.</summary>
        protected virtual string NameOf(T item) => null;

        internal void Append(T item) => List.Add(item);
        internal void Remove(T item) => List.Remove(item);
        internal bool Contains(T item) => List.Contains(item);

        public IEnumerator<T> GetEnumerator() => List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A mail or calendar folder, such as the user's own or a shared calendar.</summary>
    public class Folder
    {
        private Items items;

        public Application Application { get; set; }
        public string Name { get; set; }
        public string EntryID { get; set; } = Guid.NewGuid().ToString("N").ToUpperInvariant();
        public string StoreID { get; set; } = Guid.NewGuid().ToString("N").ToUpperInvariant();
        public OlItemType DefaultItemType { get; set; }
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();

        /// <summary>The folder's saved items.</summary>
        public Items Items => items ?? (items = new Items(this));
    }

    /// <summary>The items of a folder; a new item joins it when it is saved.</summary>
    public class Items : StandInCollection<object>
    {
        private readonly Folder folder;

        internal Items(Folder folder)
        {
            this.folder = folder;
        }

        /// <summary>Creates an unsaved appointment in this folder.</summary>
        public dynamic Add(object Type = null)
        {
            return new AppointmentItem { Application = folder.Application, Parent = folder };
        }
    }

    /// <summary>
    /// MAPI properties by their schema name (DASL). Reading a property that was never set
    /// throws, as in Outlook.
    /// </summary>
    public class PropertyAccessor
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public dynamic GetProperty(string SchemaName)
        {
            if (!values.TryGetValue(SchemaName, out object value))
                throw new KeyNotFoundException($"The property \"{SchemaName}\" is unknown or cannot be found.");
            return value;
        }

        public void SetProperty(string SchemaName, object Value)
        {
            values[SchemaName] = Value;
        }

        /// <summary>Gives a binary value as upper-case hexadecimal text.</summary>
        public string BinaryToString(object Value)
        {
            return BitConverter.ToString((byte[])Value).Replace("-", string.Empty);
        }
    }
}
