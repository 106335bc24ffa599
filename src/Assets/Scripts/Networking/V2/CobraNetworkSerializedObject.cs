/*
 * Prefixes each serialized object with its frame number. Write emits Frame as an int and then the
 * subclass payload, and Read consumes them in the same order, so subclasses must keep
 * WriteInternal and ReadInternal symmetric.
 */
using Assets.Scripts.Networking.V2.Interfaces;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking.V2
{
  public abstract class CobraNetworkSerializedObject : ICobraNetworkSerializedObject
  {
    public int Frame;

    protected abstract void WriteInternal(NetworkWriter writer);

    protected abstract void ReadInternal(NetworkReader reader);

    public void Write(NetworkWriter writer)
    {
      writer.Write(Frame);
      WriteInternal(writer);
    }

    public void Read(NetworkReader reader)
    {
      Frame = reader.ReadInt32();
      ReadInternal(reader);
    }
  }
}
