/*
 * Declares the data operations on certificate records: insert, delete by id, an update that can
 * skip chosen columns, and reads of all records or of those sharing one connection id.
 */
using System.Collections.Generic;
namespace Dratavo.HelpDesk.Service.RemoteControl.Database.Interface
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="Rc", Justification="By design.")]
    public interface IRcCertificatesDataProvider
    {
        /// <summary>
        /// Columns whose flags are set in ignoreColumns keep their stored values; the record is
        /// located by value's RcCertificateId.
        /// </summary>
        void Update(RcCertificatesData value, RcCertificatesDataColumns ignoreColumns);

        void Insert(RcCertificatesData value);

        void Delete(int? rcCertificateId);

        ICollection<RcCertificatesData> GetAll();

        ICollection<RcCertificatesData> GetByMobiControlConnectionId(int? mobiControlConnectionId);
    }
}
