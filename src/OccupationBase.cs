/*
 * Helpers for a byte encoding in which each of the eight corner directions of a cube owns one bit.
 * The vector conversions map a single-bit byte to its ±1 direction and back, and a 3D byte grid
 * can be flattened into a Base64 string.
 */
using System;
using UnityEngine;

static class OccupationBase
{
    private const int DETAILED_SIZE = 8;

    internal static bool IsColliding(Collider[] collider)
    {
        return collider != null && collider.Length > 0;
    }

    internal static byte InvertByte(int b)
    {//take 0 and convert in 7;
        // For example, 2 becomes 5; only inputs 0 to 7 stay within a byte's bit indices.
        return (byte)(7 - b);
    }

    internal static bool ByteContainBit(this byte b, int p)
    {
        // True when bit p is set, for example b = 8 and p = 3.
        return ((b & (1 << p)) != 0);
    }

    internal static string ConvertByteArrayToString(byte[,,] b)
    {
        // Flattens with the last index changing fastest, so a 2x2x2 grid yields 8 bytes and a
        // 12-character Base64 string.
        var a = new byte[b.GetLength(0) * b.GetLength(1) * b.GetLength(2)];

        var cpt = 0;
        for (var i = 0; i < b.GetLength(0); i++)
        {
            for (var j = 0; j < b.GetLength(1); j++)
            {
                for (var k = 0; k < b.GetLength(2); k++)
                {
                    a[cpt++] = b[i, j, k];
                }
            }
        }

        return Convert.ToBase64String(a);
    }

    internal static Vector3 OccByteToVector(byte b)
    {
        // The bit index is 4 for positive x plus 2 for positive y plus 1 for positive z, so 32
        // (bit 5) is (+1, -1, +1); zero or a byte with several bits set gives Vector3.zero.
        if (b == 1)
        {
            return new Vector3(-1, -1, -1);
        }

        if (b == 2)
        {
            return new Vector3(-1, -1, +1);
        }

        if (b == 4)
        {
            return new Vector3(-1, +1, -1);
        }

        if (b == 8)
        {
            return new Vector3(-1, +1, +1);
        }

        if (b == 16)
        {
            return new Vector3(+1, -1, -1);
        }

        if (b == 32)
        {
            return new Vector3(+1, -1, +1);
        }

        if (b == 64)
        {
            return new Vector3(+1, +1, -1);
        }

        if (b == 128)
        {
            return new Vector3(+1, +1, +1);
        }

        return Vector3.zero;
    }

    internal static byte VectorToOccByte(Vector3 v)
    {

        // Inverse of OccByteToVector; any vector other than the eight corners returns 0.
        if (v.IsEqual(new Vector3(-1, -1, -1)))
        {
            return 1;
        }

        if (v.IsEqual(new Vector3(-1, -1, +1)))
        {
            return 2;
        }

        if (v.IsEqual(new Vector3(-1, +1, -1)))
        {
            return 4;
        }

        if (v.IsEqual(new Vector3(-1, +1, +1)))
        {
            return 8;
        }

        if (v.IsEqual(new Vector3(+1, -1, -1)))
        {
            return 16;
        }

        if (v.IsEqual(new Vector3(+1, -1, +1)))
        {
            return 32;
        }

        if (v.IsEqual(new Vector3(+1, +1, -1)))
        {
            return 64;
        }

        if (v.IsEqual(new Vector3(+1, +1, +1)))
        {
            return 128;
        }

        return 0;
    }
}
