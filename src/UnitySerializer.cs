// Little binary writer/reader of the values a kart recording holds (little-endian, fixed sizes, no type tags).
using System.IO;
using UnityEngine;

public class UnitySerializer
{
	private readonly MemoryStream m_stream;
	private readonly BinaryWriter m_writer;
	private readonly BinaryReader m_reader;

	/// <summary>
	/// An empty serializer to write into; ByteArray gives what was written.
	/// </summary>
	public UnitySerializer()
	{
		m_stream = new MemoryStream();
		m_writer = new BinaryWriter(m_stream);
	}

	/// <summary>
	/// A serializer that reads the given bytes from the start, in the order they were written.
	/// </summary>
	public UnitySerializer(byte[] bytes)
	{
		m_stream = new MemoryStream(bytes, false);
		m_reader = new BinaryReader(m_stream);
	}

	public byte[] ByteArray
	{
		get
		{
			if (m_writer != null)
			{
				m_writer.Flush();
			}
			return m_stream.ToArray();
		}
	}

	public void Serialize(int value)
	{
		m_writer.Write(value);
	}

	public void Serialize(byte value)
	{
		m_writer.Write(value);
	}

	public void Serialize(float value)
	{
		m_writer.Write(value);
	}

	public void Serialize(Vector3 value)
	{
		m_writer.Write(value.x);
		m_writer.Write(value.y);
		m_writer.Write(value.z);
	}

	public void Serialize(Quaternion value)
	{
		m_writer.Write(value.x);
		m_writer.Write(value.y);
		m_writer.Write(value.z);
		m_writer.Write(value.w);
	}

	/// <summary>
	/// The Deserialize methods throw EndOfStreamException when the bytes run out.
	/// </summary>
	public int DeserializeInt()
	{
		return m_reader.ReadInt32();
	}

	public byte DeserializeByte()
	{
		return m_reader.ReadByte();
	}

	public float DeserializeFloat()
	{
		return m_reader.ReadSingle();
	}

	public Vector3 DeserializeVector3()
	{
		float x = m_reader.ReadSingle();
		float y = m_reader.ReadSingle();
		float z = m_reader.ReadSingle();
		return new Vector3(x, y, z);
	}

	public Quaternion DeserializeQuaternion()
	{
		float x = m_reader.ReadSingle();
		float y = m_reader.ReadSingle();
		float z = m_reader.ReadSingle();
		float w = m_reader.ReadSingle();
		return new Quaternion(x, y, z, w);
	}
}
