/*
 * Produces and checks salted hashes of text. ComputeHash appends the salt to the UTF-8 bytes of
 * the text and hashes them with the named algorithm, using MD5 for any unrecognized name. It
 * returns Base64 of the hash followed by the same salt. VerifyHash decodes such a value, sizes the
 * hash from the algorithm name, treats the remaining bytes as the salt, recomputes through
 * ComputeHash and compares the Base64 strings, so both calls must name the same algorithm.
 */
using System.Security.Cryptography;

namespace DalbeVel.Extensions;
/// <summary>
/// Methods to create and verify password hashing in c#
/// </summary>
public class SimpleHashExtensions
{
	public static string ComputeHash(string plainText, string hashAlgorithm, byte[] saltBytes)
	{
	    // Define min and max salt sizes.
	    if (saltBytes == null) {
	        // Generate a random number for the size of the salt.
	        var random = new Random();
	        // Random.Next returns the lower bound when both bounds are equal, so the generated
	        // salt is always 32 bytes.
	        var saltSize = random.Next(32, 32);
	
	        // Allocate a byte array, which will hold the salt.
	        saltBytes = new byte[saltSize];
	
	        // Initialize a random number generator.
	        var rng = new RNGCryptoServiceProvider();
	
	        // Fill the salt with num_salt_bytes random bytes.
	        rng.GetNonZeroBytes(saltBytes);
	    }
	
	    // Convert plain text into a byte array.
	    var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
	
	    // Allocate array, which will hold plain text and salt.
	    byte[] plainTextWithSaltBytes = new byte[plainTextBytes.Length + saltBytes.Length];
	
	    // Copy plain text bytes into resulting array.
	    for (var i = 0; i <= plainTextBytes.Length - 1; i++)
	    {
	        plainTextWithSaltBytes[i] = plainTextBytes[i];
	    }
	
	    // Append salt bytes to the resulting array.
	    for (var i = 0; i <= saltBytes.Length - 1; i++)
	    {
	        // The buffer holds the text and then the salt, so "abc" with a 32-byte salt hashes 35
	        // bytes.
	        plainTextWithSaltBytes[plainTextBytes.Length + i] = saltBytes[i];
	    }
	
	    HashAlgorithm h_alg;
	    // Because we support multiple hashing algorithms, we must define
	    // hash object as a common (abstract) base class. We will specify the
	    // actual hashing algorithm class later during object creation.
	
	    // Make sure hashing algorithm name is specified.
	    if (hashAlgorithm == null)
	        hashAlgorithm = "";
	
	    // Initialize appropriate hashing algorithm class.
		switch (hashAlgorithm.ToUpper())
	    {
	        // Names are upper-cased first, so "sha256" selects the same algorithm as "SHA256".
	        case "SHA1":
	            h_alg = new SHA1Managed();
	            break;
	        case "SHA256":
	            h_alg = new SHA256Managed();
	            break;
	        case "SHA384":
	            h_alg = new SHA384Managed();
	            break;
	        case "SHA512":
	            h_alg = new SHA512Managed();
	            break;
	        default:
	            // Any other name, including a null turned into empty, falls back to MD5, which
	            // VerifyHash mirrors with its 128-bit default.
	            h_alg = new MD5CryptoServiceProvider();
	            break;
	    }
	
	    // Compute hash value of our plain text with appended salt.
	    var h_bytes = h_alg.ComputeHash(plainTextWithSaltBytes);
	
	    // Create array which will hold hash and original salt bytes.
	    byte[] hashWithSaltBytes = new byte[h_bytes.Length + saltBytes.Length];
	
	    // Copy hash bytes into resulting array.
	    for (var i = 0; i <= h_bytes.Length - 1; i++)
	    {
	        hashWithSaltBytes[i] = h_bytes[i];
	    }
	
	    // Append salt bytes to the result.
	    for (var i = 0; i <= saltBytes.Length - 1; i++)
	    {
	        // The hash comes first: SHA256 gives 32 hash bytes plus 32 salt bytes, 64 in all,
	        // which encode to 88 Base64 characters.
	        hashWithSaltBytes[h_bytes.Length + i] = saltBytes[i];
	    }
	
	    // Convert result into a base64-encoded string.
	    var hashValue = Convert.ToBase64String(hashWithSaltBytes);
	
	    // Return the result.
	    return hashValue;
	}

	/// <summary>
	/// A value exactly as long as the hash yields an empty, not null, salt, so the recomputation
	/// runs unsalted instead of drawing a new random salt.
	/// </summary>
	public static bool VerifyHash(string plainText, string hashAlgorithm, string hashValue)
	{
	    try
	    {
	
	        // Convert base64-encoded hash value into a byte array.
	        var hashWithSaltBytes = Convert.FromBase64String(hashValue);
	
	        // Make sure that hashing algorithm name is specified.
	        if (hashAlgorithm == null)
	            hashAlgorithm = "";
	
	        // Size of hash is based on the specified algorithm.
	        int hashSizeInBits, hashSizeInBytes;
	
	        // Initialize appropriate hashing algorithm class.
		    switch (hashAlgorithm.ToUpper())
	        {
	            case "SHA1":
	                hashSizeInBits = 160;
	                break;
	            case "SHA256":
	                hashSizeInBits = 256;
	                break;
	            case "SHA384":
	                hashSizeInBits = 384;
	                break;
	            case "SHA512":
	                hashSizeInBits = 512;
	                break;
	            // This 128-bit size must stay in step with the MD5 fallback in ComputeHash, or
	            // unknown names would split hash and salt at the wrong byte.
	            default:
	                // Must be MD5
	                hashSizeInBits = 128;
	                break;
	        }
	        // Convert size of hash from bits to bytes.
	        hashSizeInBytes = hashSizeInBits / 8;
	
	        // Make sure that the specified hash value is long enough.
	        if (hashWithSaltBytes.Length < hashSizeInBytes)
	            return false;
	
	
	        // Allocate array to hold original salt bytes retrieved from hash.
	        var saltBytes = new byte[hashWithSaltBytes.Length - hashSizeInBytes];
	
	        // Copy salt from the end of the hash to the new array.
	        for (var i = saltBytes.Length - 1; i >= 0; i--)
	            saltBytes[i] = hashWithSaltBytes[hashSizeInBytes + i];
	
	        // Compute a new hash string.
	        var expectedHashString = ComputeHash(plainText, hashAlgorithm, saltBytes);
	
	        // If the computed hash matches the specified hash,
	        // the plain text value must be correct.
	        return hashValue == expectedHashString;
	    }
	    catch (Exception ex)
	    {
	        // Malformed Base64 throws FormatException above, so invalid input returns false rather
	        // than an error.
	        return false;
	    }
	}
}
