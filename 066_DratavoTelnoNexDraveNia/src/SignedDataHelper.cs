/*
 * Signs and checks DataContract payloads: CreateSignedData serializes an object to text, signs its
 * UTF-8 bytes with Cripter and base32-encodes the signature; GetData verifies that signature
 * before deserializing. The Data string must reach GetData unchanged, because the signature covers
 * its exact bytes.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace Dratavo.TelnoNex.DraveNia
{
    public static class SignedDataHelper
    {
        public static T GetData<T>(this SignedData signedData)
        {
            if (signedData == null)
                throw new ArgumentNullException("signedData");

            // Verification runs before deserialization, so a payload with a bad signature is never
            // read into T.
            if (!Cripter.VerifyStringSignature(signedData.Data, signedData.Signature))
                throw new InvalidOperationException("The signature for 'Signed Data' object is not valid.");

            var serializer = new DataContractSerializer(typeof(T));
            // Parses the same UTF-8 bytes that were verified.
            using (var strm = new MemoryStream(Encoding.UTF8.GetBytes(signedData.Data)))
                return (T) serializer.ReadObject(strm);
        }

        public static SignedData CreateSignedData<T>(T data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            string contractString;
            var dataContractSerializer = new DataContractSerializer(typeof(T));

            using (var memStream = new MemoryStream())
            using (var tw = new StreamReader(memStream))
            {
                dataContractSerializer.WriteObject(memStream, data);
                // Rewinds after writing; otherwise ReadToEnd starts at the end and returns an
                // empty string.
                memStream.Position = 0;
                contractString = tw.ReadToEnd();
            }

            // SignString returns a 40-byte signature, above Encode's 16-byte minimum, so encoding
            // does not throw.
            var signature = Cripter.Encode(Cripter.SignString(contractString));
            return new SignedData { Data = contractString, Signature = signature };
        }
    }
}
