/*
 * Contract for reading the chosen DnsConfig and being told of property changes.
 */
using BrinoLia.UI.Models;
using System.ComponentModel;

namespace BrinoLia.UI.Interfaces
{
    public interface IDnsSettings
    {
        DnsConfig GetSelectedConfig();
        event PropertyChangedEventHandler PropertyChanged;
    }
}
