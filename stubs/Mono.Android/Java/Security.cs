// Stand-in for the Android Keystore and the Java crypto bindings the app calls (Java.Security,
// Javax.Crypto, Android.Security.Keystore): the device's keystore keeps each key under its alias
// in the device's data folder (keystore/<alias>), and AES/GCM/NoPadding is done by .NET's AesGcm,
// with Java's layout of the result (the cipher text, then the tag).
using System;
using System.IO;
using System.Security.Cryptography;
using Android.Runtime;

namespace Java.Security
{
    public interface IKey : IJavaObject
    {
    }

    /// <summary>The "AndroidKeyStore" keystore (the only one asked for): the keys the device keeps for the app.</summary>
    public sealed class KeyStore : Java.Lang.Object
    {
        public interface ILoadStoreParameter : IJavaObject
        {
        }

        KeyStore()
        {
        }

        internal static string PathOf(string alias) => System.IO.Path.Combine(AndroidDevice.DataDir, "keystore", alias);

        public static KeyStore GetInstance(string type) => new KeyStore();

        public void Load(ILoadStoreParameter param)
        {
        }

        public bool ContainsAlias(string alias) => File.Exists(PathOf(alias));

        public IKey GetKey(string alias, char[] password) => new Javax.Crypto.SecretKey(File.ReadAllBytes(PathOf(alias)));
    }
}

namespace Java.Security.Spec
{
    public interface IAlgorithmParameterSpec : IJavaObject
    {
    }
}

namespace Javax.Crypto
{
    internal sealed class SecretKey : Java.Lang.Object, Java.Security.IKey
    {
        internal SecretKey(byte[] bytes)
        {
            Bytes = bytes;
        }

        internal byte[] Bytes { get; }
    }

    public enum CipherMode
    {
        EncryptMode = 1,
        DecryptMode = 2,
    }

    /// <summary>Makes a key in the Android Keystore under the alias its spec names.</summary>
    public sealed class KeyGenerator : Java.Lang.Object
    {
        Android.Security.Keystore.KeyGenParameterSpec _spec;

        KeyGenerator()
        {
        }

        public static KeyGenerator GetInstance(string algorithm, string provider) => new KeyGenerator();

        public void Init(Java.Security.Spec.IAlgorithmParameterSpec @params) => _spec = (Android.Security.Keystore.KeyGenParameterSpec)@params;

        /// <summary>A new 128-bit AES key, kept under the spec's alias.</summary>
        public Java.Security.IKey GenerateKey()
        {
            byte[] bytes = RandomNumberGenerator.GetBytes(16);
            string path = Java.Security.KeyStore.PathOf(_spec.KeystoreAlias);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return new SecretKey(bytes);
        }
    }

    /// <summary>AES/GCM/NoPadding (the only transformation asked for) with a 128-bit tag.</summary>
    public sealed class Cipher : Java.Lang.Object
    {
        const int TagBytes = 16;
        CipherMode _mode;
        byte[] _key;
        byte[] _iv;

        Cipher()
        {
        }

        public static Cipher GetInstance(string transformation) => new Cipher();

        /// <summary>Encrypting, with a new IV.</summary>
        public void Init(CipherMode opmode, Java.Security.IKey key) =>
            Init(opmode, key, new Spec.GCMParameterSpec(TagBytes * 8, RandomNumberGenerator.GetBytes(12)));

        public void Init(CipherMode opmode, Java.Security.IKey key, Java.Security.Spec.IAlgorithmParameterSpec @params)
        {
            _mode = opmode;
            _key = ((SecretKey)key).Bytes;
            _iv = ((Spec.GCMParameterSpec)@params).GetIV();
        }

        public byte[] GetIV() => (byte[])_iv.Clone();

        public byte[] DoFinal(byte[] input)
        {
            using var aes = new AesGcm(_key, TagBytes);
            if (_mode == CipherMode.EncryptMode)
            {
                var output = new byte[input.Length + TagBytes];
                aes.Encrypt(_iv, input, output.AsSpan(0, input.Length), output.AsSpan(input.Length));
                return output;
            }
            var plain = new byte[input.Length - TagBytes];
            aes.Decrypt(_iv, input.AsSpan(0, plain.Length), input.AsSpan(plain.Length), plain);
            return plain;
        }
    }
}

namespace Javax.Crypto.Spec
{
    public sealed class GCMParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
    {
        readonly byte[] _iv;

        /// <summary>The tag is always 128 bits here, as the app asks.</summary>
        public GCMParameterSpec(int tLen, byte[] src)
        {
            _iv = (byte[])src.Clone();
        }

        public byte[] GetIV() => (byte[])_iv.Clone();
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
        public const string BlockModeGcm = "GCM";
        public const string EncryptionPaddingNone = "NoPadding";
    }

    /// <summary>What a key made in the Android Keystore is for; the stand-in keeps only its alias.</summary>
    public sealed class KeyGenParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
    {
        KeyGenParameterSpec(string keystoreAlias)
        {
            KeystoreAlias = keystoreAlias;
        }

        public string KeystoreAlias { get; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly string _alias;

            public Builder(string keystoreAlias, KeyStorePurpose purposes)
            {
                _alias = keystoreAlias;
            }

            public Builder SetBlockModes(params string[] blockModes) => this;

            public Builder SetEncryptionPaddings(params string[] paddings) => this;

            public KeyGenParameterSpec Build() => new KeyGenParameterSpec(_alias);
        }
    }
}
