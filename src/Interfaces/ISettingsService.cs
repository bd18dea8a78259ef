/*
 * Contract for the in-memory AppSettings and the asynchronous calls that load and save them.
 */
using BrinoLia.UI.Models;
using System.Threading.Tasks;

namespace BrinoLia.UI.Interfaces
{
    public interface ISettingsService
    {
        AppSettings Current { get; }
        Task LoadAsync();
        Task SaveAsync();
    }
}
