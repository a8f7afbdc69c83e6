/*
 * Declares a single operation that turns an InputForFullDescription into a
 * FullApplicationDescription.
 */
using Dratavo.InfoExtraction.Models;

namespace Dratavo.InfoExtraction.Interfaces
{
    public interface IFullApplicationDescription
    {
        FullApplicationDescription GetAppFullData(InputForFullDescription input);
    }
}
