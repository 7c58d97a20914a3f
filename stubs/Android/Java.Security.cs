// Stand-in for Java.Security (KeyStore, keys), Javax.Crypto (Cipher, KeyGenerator) and Android.Security.Keystore: an in-memory "AndroidKeyStore" whose AES keys encrypt through .NET's AES.
using System;
using System.Collections.Generic;

namespace Java.Security
{
	public interface IKey : Android.Runtime.IJavaObject
	{
		string Algorithm { get; }
	}

	public class GeneralSecurityException : Java.Lang.Exception
	{
		public GeneralSecurityException(string message) : base(message) { }
	}

	public class KeyStoreException : GeneralSecurityException
	{
		public KeyStoreException(string message) : base(message) { }
	}

	public class InvalidKeyException : GeneralSecurityException
	{
		public InvalidKeyException(string message) : base(message) { }
	}

	public class NoSuchAlgorithmException : GeneralSecurityException
	{
		public NoSuchAlgorithmException(string message) : base(message) { }
	}

	/// <summary>
	/// The "AndroidKeyStore": keys made by KeyGenerator for it, kept by alias for the life of the
	/// process. It must be loaded before use.
	/// </summary>
	public sealed class KeyStore : Java.Lang.Object
	{
		/// <summary>
		/// Keys are held in this process's memory only and vanish when it ends, unlike the
		/// platform's AndroidKeyStore, which keeps them across restarts of the app.
		/// </summary>
		internal static readonly Dictionary<string, IKey> AndroidKeys = new Dictionary<string, IKey>();

		bool loaded;

		KeyStore() { }

		public static KeyStore GetInstance(string type)
		{
			if (type != "AndroidKeyStore")
				throw new KeyStoreException(type + " not found");
			return new KeyStore();
		}

		public void Load(ILoadStoreParameter param) { loaded = true; }

		public bool IsKeyEntry(string alias)
		{
			CheckLoaded();
			lock (AndroidKeys)
				return AndroidKeys.ContainsKey(alias);
		}

		public IKey GetKey(string alias, char[] password)
		{
			CheckLoaded();
			IKey key;
			lock (AndroidKeys)
				return AndroidKeys.TryGetValue(alias, out key) ? key : null;
		}

		public void DeleteEntry(string alias)
		{
			CheckLoaded();
			lock (AndroidKeys)
				AndroidKeys.Remove(alias);
		}

		void CheckLoaded()
		{
			if (!loaded)
				throw new KeyStoreException("Uninitialized keystore");
		}

		public interface ILoadStoreParameter : Android.Runtime.IJavaObject
		{
		}
	}
}

namespace Java.Security.Spec
{
	public interface IAlgorithmParameterSpec : Android.Runtime.IJavaObject
	{
	}
}

namespace Javax.Crypto
{
	public interface ISecretKey : Java.Security.IKey
	{
	}

	public class BadPaddingException : Java.Security.GeneralSecurityException
	{
		public BadPaddingException(string message) : base(message) { }
	}

	public class IllegalBlockSizeException : Java.Security.GeneralSecurityException
	{
		public IllegalBlockSizeException(string message) : base(message) { }
	}

	public enum CipherMode
	{
		EncryptMode = 1,
	}

	/// <summary>An AES key whose bytes stay inside the key store.</summary>
	sealed class AesKey : Java.Lang.Object, ISecretKey
	{
		internal readonly byte[] Bytes;
		internal AesKey(byte[] bytes) { Bytes = bytes; }
		public string Algorithm { get { return "AES"; } }
	}

	/// <summary>Makes AES keys; with the AndroidKeyStore provider the key is stored under the spec's alias.</summary>
	public sealed class KeyGenerator : Java.Lang.Object
	{
		readonly string provider;
		Android.Security.Keystore.KeyGenParameterSpec spec;

		KeyGenerator(string provider) { this.provider = provider; }

		public static KeyGenerator GetInstance(string algorithm, string provider)
		{
			if (algorithm != "AES")
				throw new Java.Security.NoSuchAlgorithmException(algorithm + " KeyGenerator not available");
			if (provider != "AndroidKeyStore")
				throw new Java.Security.NoSuchAlgorithmException("no such provider: " + provider);
			return new KeyGenerator(provider);
		}

		/// <summary>
		/// A spec of any other type throws InvalidCastException here, where the platform's
		/// KeyGenerator.Init throws InvalidAlgorithmParameterException.
		/// </summary>
		public void Init(Java.Security.Spec.IAlgorithmParameterSpec @params) { spec = (Android.Security.Keystore.KeyGenParameterSpec)@params; }

		public ISecretKey GenerateKey()
		{
			if (spec == null)
				throw new Java.Lang.IllegalStateException("Not initialized");
			var key = new AesKey(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
			lock (Java.Security.KeyStore.AndroidKeys)
				Java.Security.KeyStore.AndroidKeys[spec.KeystoreAlias] = key;
			return key;
		}
	}

	/// <summary>AES/CBC with PKCS#7 padding, for encrypting only: each Init picks a fresh random IV, as the Android key store insists.</summary>
	public sealed class Cipher : Java.Lang.Object
	{
		AesKey key;
		byte[] iv;

		Cipher() { }

		public static Cipher GetInstance(string transformation)
		{
			// Any other transformation throws, even ones the platform offers, such as
			// AES/GCM/NoPadding.
			if (!string.Equals(transformation, "AES/CBC/PKCS7Padding", StringComparison.OrdinalIgnoreCase))
				throw new Java.Security.NoSuchAlgorithmException("No provider found for " + transformation);
			return new Cipher();
		}

		public void Init(CipherMode opmode, Java.Security.IKey key)
		{
			// Only encryption is possible here, with no decrypt mode and no way to read the IV,
			// while the platform's Cipher also decrypts when given the IV.
			if (opmode != CipherMode.EncryptMode)
				throw new Java.Security.InvalidKeyException("IV required when decrypting");
			this.key = key as AesKey;
			if (this.key == null)
				throw new Java.Security.InvalidKeyException("Unsupported key");
			iv = System.Security.Cryptography.RandomNumberGenerator.GetBytes(16);
		}

		public byte[] DoFinal(byte[] input)
		{
			if (key == null)
				throw new Java.Lang.IllegalStateException("Cipher not initialized");
			using (var aes = System.Security.Cryptography.Aes.Create())
			{
				aes.Key = key.Bytes;
				return aes.EncryptCbc(input, iv, System.Security.Cryptography.PaddingMode.PKCS7);
			}
		}
	}
}

namespace Android.Security.Keystore
{
	[Flags]
	public enum KeyStorePurpose
	{
		Encrypt = 1,
		Decrypt = 2,
	}

	public static class KeyProperties
	{
		public const string KeyAlgorithmAes = "AES";
		public const string BlockModeCbc = "CBC";
		public const string EncryptionPaddingPkcs7 = "PKCS7Padding";
	}

	public class KeyPermanentlyInvalidatedException : Java.Security.InvalidKeyException
	{
		public KeyPermanentlyInvalidatedException(string message) : base(message) { }
	}

	/// <summary>How a key of the Android key store is to be made: alias, purposes, modes.</summary>
	public sealed class KeyGenParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
	{
		KeyGenParameterSpec() { }

		public string KeystoreAlias { get; private set; }
		public KeyStorePurpose Purposes { get; private set; }
		public bool IsUserAuthenticationRequired { get; private set; }

		public sealed class Builder : Java.Lang.Object
		{
			readonly KeyGenParameterSpec spec = new KeyGenParameterSpec();

			public Builder(string keystoreAlias, KeyStorePurpose purposes)
			{
				spec.KeystoreAlias = keystoreAlias;
				spec.Purposes = purposes;
			}

			/// <summary>The stand-in's keys are AES-256 for CBC with PKCS#7 padding, whatever is asked.</summary>
			public Builder SetBlockModes(params string[] blockModes) { return this; }
			public Builder SetEncryptionPaddings(params string[] paddings) { return this; }
			/// <summary>
			/// The flag is only kept: keys made with it encrypt at once, while the platform refuses
			/// to use such a key until the user has authenticated.
			/// </summary>
			public Builder SetUserAuthenticationRequired(bool required) { spec.IsUserAuthenticationRequired = required; return this; }
			public KeyGenParameterSpec Build() { return spec; }
		}
	}
}
