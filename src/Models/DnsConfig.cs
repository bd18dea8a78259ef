/*
 * A DNS entry that supports data binding. Each property setter stores the new value and then
 * raises PropertyChanged through BaseModel with that property's name, even when the value is
 * unchanged, so bound views and any listener hear of every assignment. Addresses are kept as plain
 * strings and are not checked here.
 */
using BrinoLia.UI.Tools;

namespace BrinoLia.UI.Models
{
    public class DnsConfig : BaseModel
    {
        private string name;
        public string Name { get => name; set { name = value; OnPropertyChanged(nameof(Name)); } }

        private string primaryAddress;
        public string PrimaryAddress { get => primaryAddress; set { primaryAddress = value; OnPropertyChanged(nameof(PrimaryAddress)); } }

        private string secondaryAddress;
        public string SecondaryAddress { get => secondaryAddress; set { secondaryAddress = value; OnPropertyChanged(nameof(SecondaryAddress)); } }

        private bool isDefault;
        public bool IsDefault { get => isDefault; set { isDefault = value; OnPropertyChanged(nameof(IsDefault)); } }

        private bool isEditable;
        public bool IsEditable { get => isEditable; set { isEditable = value; OnPropertyChanged(nameof(IsEditable)); } }
    }
}
