/*
 * Parses a signed XML licence, checks its RSA signature with the public key, and then checks the
 * product, the revoked list and the build date, in that order. It always returns a LicenseResult
 * and never throws. A missing element, a bad number, date or Guid, or a bad base64 signature
 * becomes an Invalid result that carries the exception's message. The caller supplies the product,
 * build time, key and revoked ids, and the validator never changes them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Starfish.Licensing
{
    /// <summary>
    /// Checks a licence of the form
    /// &lt;License&gt;&lt;Id/&gt;&lt;Product/&gt;&lt;Owner/&gt;&lt;ArmLimit/&gt;&lt;Issued/&gt;&lt;UpdatesUntil/&gt;&lt;Signature/&gt;&lt;/License&gt;
    /// (dates yyyy-MM-dd): the signature is RSA with SHA-256 over the other values joined by '|'.
    /// </summary>
    public class LicenseValidator
    {
        private readonly string _product;
        private readonly DateTime _buildTime;
        private readonly RSACryptoServiceProvider _publicKey;
        private readonly List<Guid> _revoked;

        public LicenseValidator(string product, DateTime buildTime, RSACryptoServiceProvider publicKey, List<Guid> revoked)
        {
            _product = product;
            _buildTime = buildTime;
            _publicKey = publicKey;
            _revoked = revoked;
        }

        public LicenseResult LoadAndCheck(string xml)
        {
            License license;
            byte[] signed, signature;
            try
            {
                var root = XElement.Parse(xml);
                // A missing element throws FormatException, which the catch turns into a malformed
                // result. An empty element still passes this step.
                string Value(string name) => (string)root.Element(name) ?? throw new FormatException("'" + name + "' is missing");
                var values = new[] { "Id", "Product", "Owner", "ArmLimit", "Issued", "UpdatesUntil" }.Select(Value).ToArray();
                license = new License
                {
                    Id = Guid.Parse(values[0]),
                    Product = values[1],
                    Owner = values[2],
                    ArmLimit = int.Parse(values[3], CultureInfo.InvariantCulture),
                    Issued = DateTime.ParseExact(values[4], "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    UpdatesUntil = DateTime.ParseExact(values[5], "yyyy-MM-dd", CultureInfo.InvariantCulture)
                };
                // The signature covers the element texts exactly as written, in this fixed order,
                // and not the parsed values. So an ArmLimit of "042" is signed as "042".
                signed = Encoding.UTF8.GetBytes(string.Join("|", values));
                signature = Convert.FromBase64String(Value("Signature"));
            }
            catch (Exception ex)
            {
                return LicenseResult.Invalid("License is malformed: " + ex.Message);
            }

            // The signature is checked first, so any altered licence reports only that its
            // signature is invalid.
            if (!_publicKey.VerifyData(signed, "SHA256", signature))
                return LicenseResult.Invalid("License signature is invalid");
            if (license.Product != _product)
                return LicenseResult.Invalid("License is for '" + license.Product + "', not '" + _product + "'");
            if (_revoked.Contains(license.Id))
                return LicenseResult.Invalid("License was revoked");
            // Dates are compared by day. A build made on the UpdatesUntil day passes, and one made
            // a day later fails.
            if (license.Issued > license.UpdatesUntil || _buildTime.Date > license.UpdatesUntil.Date)
                return LicenseResult.Invalid("License does not cover a version built on " + _buildTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            return LicenseResult.Valid(license);
        }
    }
}
