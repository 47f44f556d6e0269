using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands
{
    /// <summary>
    /// A command made of fields, which a reply from the device is parsed into.
    /// </summary>
    public abstract class BaseCommand : INotifyPropertyChanged
    {
        private readonly List<FieldBase> m_Fields = new List<FieldBase>();

        public event PropertyChangedEventHandler PropertyChanged;

        [XmlIgnore]
        public List<FieldBase> Fields { get { return m_Fields; } }

        /// <summary>
        /// Parses a reply into the command; unless commit is set, the fields keep their values.
        /// </summary>
        public bool Parse(Dictionary<string, string> commandResult, bool commit)
        {
            var kept = commit ? null : Fields.Select(f => f.UntypedValue).ToList();
            try
            {
                return OnParse(commandResult);
            }
            finally
            {
                for (int i = 0; kept != null && i < kept.Count; i++)
                {
                    Fields[i].UntypedValue = kept[i];
                }
            }
        }

        public void AcceptChanges()
        {
            Fields.ForEach(f => f.AcceptChanges());
        }

        protected abstract bool OnParse(Dictionary<string, string> commandResult);

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
