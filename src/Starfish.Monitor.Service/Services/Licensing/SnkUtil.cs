/*
 * Builds an RSA public-key object from an assembly's strong-name public key. The key blob is
 * parsed in either the short public layout or the longer private layout. Each little-endian field
 * is copied into the big-endian form that RSAParameters expects.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using Starfish.Common.Infrastructure;

namespace Starfish.Monitor.Service.Services.Licensing
{
	/// <summary>
	/// Common routines for SNK-style keys.
	/// </summary>
	internal static class SnkUtil
	{
		/// <summary>
		/// Take a look at the assembly's public key, and give us a public key object!
		/// </summary>
		public static RSACryptoServiceProvider GetPublicKeyFromAssembly(Assembly assembly)
		{
			Argument.IsNotNull(() => assembly);
			// An unsigned assembly returns an empty array, which is rejected below.
			var keyBytes = assembly.GetName().GetPublicKey();
			if (keyBytes.Length == 0)
			{
				throw new Exception("No public key in assembly.");
			}
			var rsaParameters = GetRSAParameters(keyBytes);
			var rsaPublicKey = new RSACryptoServiceProvider();
			rsaPublicKey.ImportParameters(rsaParameters);
			return rsaPublicKey;
		}

		/// <summary>
		/// Offsets of the magic header: 20 in the public-key form from an assembly, after its
		/// 12-byte prefix and 8-byte blob header, and 8 in the private form, after the blob header
		/// alone.
		/// </summary>
		private const int _rsa1HeaderIndex = 20;
		private const int _rsa2HeaderIndex = 8;

		private static readonly byte[] _rsa1Header = { 0x52, 0x53, 0x41, 0x31 }; // "RSA1"
		private static readonly byte[] _rsa2Header = { 0x52, 0x53, 0x41, 0x32 }; // "RSA2"

		/// <summary>
		/// Build the RSA parameters from the key bytes
		/// </summary>
		private static RSAParameters GetRSAParameters(byte[] keyBytes)
		{
			Argument.IsNotNull(() => keyBytes);
			Argument.IsNot(keyBytes.Length == 0, "keyBytes");
			// 160 bytes is the public form of a 1024-bit key: 20 header bytes, 4 magic, 4 bit
			// length, 4 exponent and 128 modulus bytes. Any other length is parsed as the private
			// form.
			var isPublic = IsPublicLength(keyBytes);
			int index;
			if (isPublic)
			{
				// Check the header for "RSA1"
				if (!CheckHeader(keyBytes, _rsa1Header, _rsa1HeaderIndex))
				{
					throw new Exception("Incorrect header.");
				}
				// For the public form, index becomes 24, and skipping the bit length below gives
				// 28. The exponent then occupies bytes 28 to 31 and the modulus bytes 32 to 159,
				// which ends exactly at 160.
				index = _rsa1HeaderIndex + _rsa1Header.Length;
			}
			else
			{
				// Check the header for "RSA2"
				if (!CheckHeader(keyBytes, _rsa2Header, _rsa2HeaderIndex))
				{
					throw new Exception("Incorrect header.");
				}
				index = _rsa2HeaderIndex + _rsa2Header.Length;
			}
			// Skip ahead 4 bytes to go past the bit length.
			index += 4;
			var rsaParameters = new RSAParameters();
			// The field sizes are fixed for a 1024-bit key. A blob too short for a field leaves
			// that field null instead of throwing here.
			rsaParameters.Exponent = ReverseBlockCopy(keyBytes, ref index, 4); 
			rsaParameters.Modulus = ReverseBlockCopy(keyBytes, ref index, 128);
			if (isPublic)
			{
				return rsaParameters;
			}
			// Private fields follow the modulus in this order. For a private blob, P starts at
			// byte 148: offset 8, plus 4 magic, 4 bit length, 4 exponent and 128 modulus bytes.
			rsaParameters.P = ReverseBlockCopy(keyBytes, ref index, 64);
			rsaParameters.Q = ReverseBlockCopy(keyBytes, ref index, 64);
			rsaParameters.DP = ReverseBlockCopy(keyBytes, ref index, 64);
			rsaParameters.DQ = ReverseBlockCopy(keyBytes, ref index, 64);
			rsaParameters.InverseQ = ReverseBlockCopy(keyBytes, ref index, 64);
			rsaParameters.D = ReverseBlockCopy(keyBytes, ref index, 128);
			return rsaParameters;
		}

		private static byte[] ReverseBlockCopy(byte[] source, ref int index, int size)
		{
			// Returns null without moving the index when fewer than size bytes remain.
			if (source == null || source.Length < index + size)
			{
				return null;
			}
			var dest = new byte[size];
			Buffer.BlockCopy(source, index, dest, 0, size);
			// Blob fields are stored little-endian, so each is reversed into the big-endian order
			// RSAParameters uses.
			Array.Reverse(dest);
			index = index + size;
			return dest;
		}

		private static bool IsPublicLength(byte[] keyBytes)
		{
			return keyBytes.Length == 160;
		}

		private static bool CheckHeader(byte[] keyBytes, byte[] header, int index)
		{			
			// A blob too short to hold the header fails the check instead of indexing out of
			// range.
			if (index + header.Length > keyBytes.Length)
			{
				return false;
			}
			for (var i = 0; i < header.Length; i++)
			{
				if (keyBytes[index + i] != header[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
