/*
 * Validates license XML against this assembly's own public key, its build date and a list of
 * revoked license GUIDs read from an embedded resource. On success, it keeps the license and
 * broadcasts it on the info bus.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using Starfish.Common.Infrastructure;
using Starfish.Licensing;
using Starfish.Monitor.Service.Services.Bus;

namespace Starfish.Monitor.Service.Services.Licensing
{
	public class LicenseService : ILicenseService
	{
		private readonly IInfoBus _bus;
		/// <summary>
		/// Null until a valid license is loaded. An invalid load leaves the previously loaded
		/// license in place.
		/// </summary>
		private License _license;
		private readonly Assembly _assembly = typeof(LicenseService).Assembly;

		public LicenseService(IInfoBus bus)
		{
			_bus = bus;
		}

		public License GetLicense()
		{
			return _license;
		}

		public LicenseResult Load(string licenseXml)
		{
			var result = LoadInternal(licenseXml);
			if (result.IsValid)
			{
				_license = result.License;
				_bus.BroadcastValidLicense(result.License);
			}
			return result;
		}

		private LicenseResult LoadInternal(string licenseXml)
		{
			// The RSA key is created for each validation and disposed once LoadAndCheck returns.
			using (var publicKey = PublicKey())
			{
				return new LicenseValidator("Starfish Monitor", BuildTime(), publicKey, Revoked()).LoadAndCheck(licenseXml);
			}
		}

		private RSACryptoServiceProvider PublicKey()
		{
			return SnkUtil.GetPublicKeyFromAssembly(_assembly);
		}

		private DateTime BuildTime()
		{
			// Only the date part of the build time is used. If the attribute is missing, the null
			// cast result causes a NullReferenceException.
			return ((BuildTimeAttribute)Attribute.GetCustomAttribute(_assembly, typeof(BuildTimeAttribute))).BuildTime.Date;
		}

		private List<Guid> Revoked()
		{
			// Each resource line is parsed as a GUID, so a malformed line throws a FormatException
			// and stops validation.
			return new Resource<LicenseService>().ReadAllLines("RevokedGuids.txt").ConvertAll(x => new Guid(x));
		}
	}
}
