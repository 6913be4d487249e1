using System;
using System.Security.Cryptography;

namespace Savage
{
    /// <summary>
    /// Defines the <see cref="RandomBytesGenerator" />
    /// </summary>
    public static class RandomBytesGenerator
    {
        /// <summary>
        /// The Generate
        /// </summary>
        /// <param name="arraySize">The arraySize<see cref="int"/></param>
        /// <returns>The <see cref="byte[]"/></returns>
        public static byte[] Generate(int arraySize)
        {
            // Zero and negative sizes are refused before any allocation, so callers never receive
            // an empty array.
            if (arraySize < 1)
            {
                throw new ArgumentException("Array size cannot be less than 1");
            }

            RandomNumberGenerator csprng = RandomNumberGenerator.Create();

            byte[] destination = new byte[arraySize];

            // Fills every byte of the array from the cryptographic generator.
            csprng.GetBytes(destination);

            return destination;
        }

        /// <summary>
        /// The GenerateAsBase64
        /// </summary>
        /// <param name="arraySize">The arraySize<see cref="int"/></param>
        /// <returns>The <see cref="string"/></returns>
        public static string GenerateAsBase64(int arraySize)
        {
            // Base64 output is 4 characters per 3 bytes, rounded up with padding, so 32 bytes
            // become 44 characters.
            return Convert.ToBase64String(Generate(arraySize));
        }
    }
}
