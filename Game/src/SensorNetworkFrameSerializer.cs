/*
 * Converts a SensorNetworkFrame to and from a compact binary layout. The layout starts with a
 * header of a magic number, a version byte and the frame id, followed by four length-prefixed
 * arrays in a fixed order: anchors, sensor values, arrows and labels. Serialize calls one Write
 * helper per array, and TryDeserialize calls the matching Read helpers in the same order, so a
 * change to field order or sizes on one side must be mirrored on the other. Every Read helper goes
 * through ReadLength, which rejects counts that the remaining bytes cannot hold. Decoding failures
 * are reported by returning false rather than by throwing.
 */
using System;
using System.IO;
using UnityEngine;

public static class SensorNetworkFrameSerializer
{
    private const uint Magic = 0x534E4631; // "SNF1"
    private const byte Version = 1;

    /// <summary>
    /// Writes the header and then the arrays, in the order that TryDeserialize expects. Null arrays
    /// are written as a count of 0, so they come back as empty arrays rather than null.
    /// </summary>
    public static byte[] Serialize(SensorNetworkFrame frame)
    {
        using (var stream = new MemoryStream(512))
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write(Magic);
            writer.Write(Version);
            writer.Write(frame.frameId);

            WriteVector2Array(writer, frame.rbAnchors);
            WriteSensorValueFrames(writer, frame.sensorValues);
            WriteArrowFrames(writer, frame.rigidBodyArrows);
            WriteLabelFrames(writer, frame.rigidBodyLabels);

            return stream.ToArray();
        }
    }

    /// <summary>
    /// Returns false for null or empty input and, without logging, for a wrong magic number or
    /// version. Truncated or oversized data also returns false, with a warning logged by the catch
    /// below. Bytes left after the last array are not checked and are ignored.
    /// </summary>
    public static bool TryDeserialize(byte[] data, out SensorNetworkFrame frame)
    {
        frame = default;

        if (data == null || data.Length == 0)
        {
            return false;
        }

        try
        {
            using (var stream = new MemoryStream(data))
            using (var reader = new BinaryReader(stream))
            {
                uint magic = reader.ReadUInt32();
                if (magic != Magic)
                {
                    return false;
                }

                byte version = reader.ReadByte();
                if (version != Version)
                {
                    return false;
                }

                // Reads in the same order that Serialize writes. Running out of bytes makes
                // BinaryReader throw, and the catch turns that into a false result.
                frame.frameId = reader.ReadInt32();
                frame.rbAnchors = ReadVector2Array(reader);
                frame.sensorValues = ReadSensorValueFrames(reader);
                frame.rigidBodyArrows = ReadArrowFrames(reader);
                frame.rigidBodyLabels = ReadLabelFrames(reader);
                return true;
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[SensorNetworkFrameSerializer] Failed to deserialize frame: {ex.Message}");
            // Resets the out value so that a partly filled frame is never returned on failure.
            frame = default;
            return false;
        }
    }

    private static void WriteVector2Array(BinaryWriter writer, Vector2[] values)
    {
        if (values == null || values.Length == 0)
        {
            // The literal 0 uses the Int32 overload, so it writes the same four-byte count that
            // ReadLength reads.
            writer.Write(0);
            return;
        }

        int length = values.Length;
        writer.Write(length);

        for (int i = 0; i < length; i++)
        {
            writer.Write(values[i].x);
            writer.Write(values[i].y);
        }
    }

    /// <summary>
    /// Reads a four-byte count and clamps negative values to 0. It throws if that many elements of
    /// at least minElementSize bytes cannot fit in the bytes still left, so a corrupt count cannot
    /// force a huge allocation. For example, with 100 bytes remaining and minElementSize 12, at
    /// most 8 elements are allowed, and a count of 9 throws.
    /// </summary>
    private static int ReadLength(BinaryReader reader, int minElementSize)
    {
        int length = Mathf.Max(0, reader.ReadInt32());
        long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
        // Dividing remaining, instead of multiplying length, avoids overflow when the count is
        // large.
        if (length > remaining / minElementSize)
        {
            throw new InvalidDataException($"Array length {length} exceeds remaining data ({remaining} bytes).");
        }
        return length;
    }

    private static Vector2[] ReadVector2Array(BinaryReader reader)
    {
        // Each Vector2 takes 8 bytes, two four-byte floats.
        int length = ReadLength(reader, 8);
        if (length == 0)
        {
            return Array.Empty<Vector2>();
        }

        var values = new Vector2[length];
        for (int i = 0; i < length; i++)
        {
            values[i].x = reader.ReadSingle();
            values[i].y = reader.ReadSingle();
        }
        return values;
    }

    private static void WriteSensorValueFrames(BinaryWriter writer, SensorValueFrame[] values)
    {
        if (values == null || values.Length == 0)
        {
            writer.Write(0);
            return;
        }

        int length = values.Length;
        writer.Write(length);

        for (int i = 0; i < length; i++)
        {
            var frame = values[i];
            writer.Write(frame.index);
            writer.Write(frame.displayValue);
            writer.Write(frame.prefixIndex);
        }
    }

    private static SensorValueFrame[] ReadSensorValueFrames(BinaryReader reader)
    {
        // Each element takes 12 bytes: an int index, a float displayValue and an int prefixIndex.
        int length = ReadLength(reader, 12);
        if (length == 0)
        {
            return Array.Empty<SensorValueFrame>();
        }

        var values = new SensorValueFrame[length];
        for (int i = 0; i < length; i++)
        {
            values[i].index = reader.ReadInt32();
            values[i].displayValue = reader.ReadSingle();
            values[i].prefixIndex = reader.ReadInt32();
        }
        return values;
    }

    private static void WriteArrowFrames(BinaryWriter writer, ArrowFrame[] values)
    {
        if (values == null || values.Length == 0)
        {
            writer.Write(0);
            return;
        }

        int length = values.Length;
        writer.Write(length);

        for (int i = 0; i < length; i++)
        {
            var frame = values[i];
            writer.Write(frame.index);
            writer.Write(frame.center.x);
            writer.Write(frame.center.y);
            writer.Write(frame.rotation);
            writer.Write(frame.radius);
            writer.Write(frame.length);
            writer.Write(frame.magnitude);
            writer.Write(frame.colorFactor);
            writer.Write(frame.hatSize);
            writer.Write(frame.visible);
            // A null unit is stored as an empty string, so it is read back as an empty string
            // rather than null.
            writer.Write(frame.unit ?? string.Empty);
        }
    }

    private static ArrowFrame[] ReadArrowFrames(BinaryReader reader)
    {
        // The smallest arrow takes 38 bytes: 4 for the index, 32 for eight floats, 1 for the bool
        // and 1 for the length prefix of an empty unit string.
        int length = ReadLength(reader, 38);
        if (length == 0)
        {
            return Array.Empty<ArrowFrame>();
        }

        var values = new ArrowFrame[length];
        for (int i = 0; i < length; i++)
        {
            values[i].index = reader.ReadInt32();
            // C# evaluates arguments left to right, so x is read before y, which matches the write
            // order.
            values[i].center = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            values[i].rotation = reader.ReadSingle();
            values[i].radius = reader.ReadSingle();
            values[i].length = reader.ReadSingle();
            values[i].magnitude = reader.ReadSingle();
            values[i].colorFactor = reader.ReadSingle();
            values[i].hatSize = reader.ReadSingle();
            values[i].visible = reader.ReadBoolean();
            values[i].unit = reader.ReadString();
        }
        return values;
    }

    private static void WriteLabelFrames(BinaryWriter writer, LabelFrame[] values)
    {
        if (values == null || values.Length == 0)
        {
            writer.Write(0);
            return;
        }

        int length = values.Length;
        writer.Write(length);

        for (int i = 0; i < length; i++)
        {
            var frame = values[i];
            writer.Write(frame.index);
            writer.Write(frame.center.x);
            writer.Write(frame.center.y);
            writer.Write(frame.visible);
        }
    }

    private static LabelFrame[] ReadLabelFrames(BinaryReader reader)
    {
        // Each label takes 13 bytes: an int index, two floats for the center and one bool.
        int length = ReadLength(reader, 13);
        if (length == 0)
        {
            return Array.Empty<LabelFrame>();
        }

        var values = new LabelFrame[length];
        for (int i = 0; i < length; i++)
        {
            values[i].index = reader.ReadInt32();
            values[i].center = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            values[i].visible = reader.ReadBoolean();
        }
        return values;
    }
}
