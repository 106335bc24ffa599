/*
 * Static pairs of read and write routines turn game data into UNET NetworkReader and NetworkWriter
 * byte streams and back. The stream carries no field names or tags, so each reader must take its
 * fields in exactly the order and encoding its writer puts them out. A mismatch shifts every later
 * field. Arrays and the sync list go out as a ushort count followed by their items. Composite
 * types such as RoundOverData and RoundOverPlayerResult call the per-item and per-array helpers in
 * turn. The class has no fields, so each call depends only on its reader or writer and its
 * argument.
 */
using System.Runtime.InteropServices;
using Assets.Scripts.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Networking.SyncLists;
using Assets.Scripts.Server;
using Assets.Scripts.StateMachine.States;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine.Networking;

namespace Unity
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class GeneratedNetworkCode
    {
        /// <summary>
        /// Rebuilds the sync list from a ushort count and that many items decoded by the list's own
        /// DeserializeItem. That method must read exactly what SerializeItem wrote in
        /// _WriteStructAbilityMetaDataSyncList_None.
        /// </summary>
        public static void _ReadStructAbilityMetaDataSyncList_None(NetworkReader reader, AbilityMetaDataSyncList instance)
        {

            ushort num = reader.ReadUInt16();
            // Clearing first makes the received items replace what the list already held; without
            // it each message would append to the old contents.
            instance.Clear();
            for (ushort i = 0; i < num; i += 1)
            {
                instance.AddInternal(instance.DeserializeItem(reader));
            }
        }

        /// <summary>
        /// Sends Count narrowed to a ushort, then each item fetched by index with GetItem and
        /// encoded by the list's SerializeItem.
        /// </summary>
        public static void _WriteStructAbilityMetaDataSyncList_None(NetworkWriter writer, AbilityMetaDataSyncList value)
        {

            ushort num = (ushort)value.Count;
            writer.Write(num);
            for (ushort i = 0; i < num; i += 1)
            {
                value.SerializeItem(writer, value.GetItem(i));
            }
        }

        /// <summary>
        /// Reads a ushort count and then that many strings. A count of 0 yields a new empty array
        /// rather than null, so a null array passed to any of the string-array writers arrives as
        /// empty.
        /// </summary>
        public static string[] _ReadArrayString_None(NetworkReader reader)
        {
            int num = (int)reader.ReadUInt16();
            bool flag = num == 0;
            string[] result;
            if (flag)
            {
                result = new string[0];
            }
            else
            {
                string[] array = new string[num];
                for (int i = 0; i < num; i++)
                {
                    // Assigning through the ref writes each string straight into its array slot.
                    ref string ptr = ref array[i];
                    ptr = reader.ReadString();
                }
                result = array;
            }
            return result;
        }

        /// <summary>
        /// Elements arrive as packed uint values and are narrowed back to ushort. This reverses
        /// _WriteArrayUInt16_None, which widens each element to uint before packing.
        /// </summary>
        public static ushort[] _ReadArrayUInt16_None(NetworkReader reader)
        {
            int num = (int)reader.ReadUInt16();
            bool flag = num == 0;
            ushort[] result;
            if (flag)
            {
                result = new ushort[0];
            }
            else
            {
                ushort[] array = new ushort[num];
                for (int i = 0; i < num; i++)
                {
                    ref ushort ptr = ref array[i];
                    // The packed form has variable length, so small values take fewer bytes than a
                    // fixed-width write; the reader must therefore use the packed call too.
                    ptr = (ushort)reader.ReadPackedUInt32();
                }
                result = array;
            }
            return result;
        }

        /// <summary>
        /// Writes the count as a ushort and then each string in index order. A null array goes out
        /// as count 0, which _ReadArrayString_None turns into an empty array.
        /// </summary>
        public static void _WriteArrayString_None(NetworkWriter writer, string[] value)
        {
            bool flag = value == null;
            if (flag)
            {
                writer.Write((ushort)0);
            }
            else
            {
                ushort num = (ushort)value.Length;
                writer.Write(num);
                for (ushort num2 = 0; num2 < value.Length; num2 += 1)
                {
                    writer.Write(value[(int)num2]);
                }
            }
        }

        /// <summary>
        /// Same layout as the string version, but each element is widened to uint and packed, the
        /// step that _ReadArrayUInt16_None reverses.
        /// </summary>
        public static void _WriteArrayUInt16_None(NetworkWriter writer, ushort[] value)
        {
            bool flag = value == null;
            if (flag)
            {
                writer.Write((ushort)0);
            }
            else
            {
                ushort num = (ushort)value.Length;
                writer.Write(num);
                for (ushort num2 = 0; num2 < value.Length; num2 += 1)
                {
                    writer.WritePackedUInt32((uint)value[(int)num2]);
                }
            }
        }

        /// <summary>
        /// Produces the same bytes as _WriteArrayString_None, so its output is read back by
        /// _ReadArrayString_None.
        /// </summary>
        public static void ___WriteArrayString_None(NetworkWriter writer, string[] value)
        {
            bool flag = value == null;
            if (flag)
            {
                writer.Write((ushort)0);
            }
            else
            {
                ushort num = (ushort)value.Length;
                writer.Write(num);
                for (ushort num2 = 0; num2 < value.Length; num2 += 1)
                {
                    writer.Write(value[(int)num2]);
                }
            }
        }

        /// <summary>
        /// Byte for byte the same encoding as _WriteArrayUInt16_None; its output is read back by
        /// _ReadArrayUInt16_None.
        /// </summary>
        public static void ___WriteArrayUInt16_None(NetworkWriter writer, ushort[] value)
        {
            bool flag = value == null;
            if (flag)
            {
                writer.Write((ushort)0);
            }
            else
            {
                ushort num = (ushort)value.Length;
                writer.Write(num);
                for (ushort num2 = 0; num2 < value.Length; num2 += 1)
                {
                    writer.WritePackedUInt32((uint)value[(int)num2]);
                }
            }
        }

        /// <summary>
        /// C# evaluates arguments left to right, so the first packed value read is the first
        /// constructor argument. The writer sends SoftCurrency and then HardCurrency.
        /// </summary>
        public static Reward _ReadReward_None(NetworkReader reader)
        {
            return new Reward((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
        }

        public static void _WriteReward_None(NetworkWriter writer, Reward value)
        {
            // A negative amount such as -1 becomes uint 4294967295 before packing. The int cast in
            // _ReadReward_None turns it back into -1.
            writer.WritePackedUInt32((uint)value.SoftCurrency);
            writer.WritePackedUInt32((uint)value.HardCurrency);
        }

        /// <summary>
        /// Reads no bytes and returns a fresh ArenaUnlockData. This matches
        /// _WriteArenaUnlockData_None, which writes nothing, so none of its contents cross the
        /// wire.
        /// </summary>
        public static ArenaUnlockData _ReadArenaUnlockData_None(NetworkReader reader)
        {
            ArenaUnlockData result = new ArenaUnlockData();
            return result;
        }

        /// <summary>
        /// Object initializer assignments run top to bottom, so the order of the lines below is the
        /// wire order. Moving one line would put later bytes into the wrong fields, because the
        /// order must match _WriteRoundOverPlayerResult_None.
        /// </summary>
        public static RoundOverPlayerResult _ReadRoundOverPlayerResult_None(NetworkReader reader)
        {
            return new RoundOverPlayerResult
            {
                Id = reader.ReadString(),
                CrownPoints = (int)reader.ReadPackedUInt32(),
                ReceivedCrownChest = reader.ReadBoolean(),
                ReceivedMonsterChest = reader.ReadBoolean(),
                ChestType = (ChestType)reader.ReadInt32(),
                RankPoints = (int)reader.ReadPackedUInt32(),
                TotalRankPoints = (int)reader.ReadPackedUInt32(),
                Arena = (int)reader.ReadPackedUInt32(),
                Gems = (int)reader.ReadPackedUInt32(),
                Cash = (int)reader.ReadPackedUInt32(),
                Unlocks = Unity.GeneratedNetworkCode._ReadArenaUnlockData_None(reader),
                MaxRankPoints = (int)reader.ReadPackedUInt32(),
                NextCrownChest = (int)reader.ReadPackedUInt32(),
                NextMonsterChest = (int)reader.ReadPackedUInt32()
            };
        }

        /// <summary>
        /// Writes nothing, so Unlocks adds no bytes between Cash and MaxRankPoints in a round
        /// result.
        /// </summary>
        public static void _WriteArenaUnlockData_None(NetworkWriter writer, ArenaUnlockData value)
        {
        }

        /// <summary>
        /// Id comes first, then the packed CrownPoints and the two chest flags. The remaining
        /// packed counters follow, with Unlocks contributing nothing.
        /// </summary>
        public static void _WriteRoundOverPlayerResult_None(NetworkWriter writer, RoundOverPlayerResult value)
        {
            writer.Write(value.Id);
            writer.WritePackedUInt32((uint)value.CrownPoints);
            writer.Write(value.ReceivedCrownChest);
            writer.Write(value.ReceivedMonsterChest);
            // ChestType goes out as a fixed four-byte int rather than packed, so the reader must
            // use ReadInt32 for it.
            writer.Write((int)value.ChestType);
            writer.WritePackedUInt32((uint)value.RankPoints);
            writer.WritePackedUInt32((uint)value.TotalRankPoints);
            writer.WritePackedUInt32((uint)value.Arena);
            writer.WritePackedUInt32((uint)value.Gems);
            writer.WritePackedUInt32((uint)value.Cash);
            Unity.GeneratedNetworkCode._WriteArenaUnlockData_None(writer, value.Unlocks);
            writer.WritePackedUInt32((uint)value.MaxRankPoints);
            writer.WritePackedUInt32((uint)value.NextCrownChest);
            writer.WritePackedUInt32((uint)value.NextMonsterChest);
        }

        /// <summary>
        /// Reads Name and then the packed Points, in the order that
        /// _WriteMutationPointState_GameRoundInitializationState writes them.
        /// </summary>
        public static GameRoundInitializationState.MutationPointState _ReadMutationPointState_GameRoundInitializationState(NetworkReader reader)
        {
            return new GameRoundInitializationState.MutationPointState
            {
                Name = reader.ReadString(),
                Points = (int)reader.ReadPackedUInt32()
            };
        }

        /// <summary>
        /// Uses the same count-prefixed layout as the other array readers, with each item decoded
        /// by _ReadMutationPointState_GameRoundInitializationState. A zero count gives an empty
        /// array.
        /// </summary>
        public static GameRoundInitializationState.MutationPointState[] _ReadArrayMutationPointState_None(NetworkReader reader)
        {
            int num = (int)reader.ReadUInt16();
            bool flag = num == 0;
            GameRoundInitializationState.MutationPointState[] result;
            if (flag)
            {
                result = new GameRoundInitializationState.MutationPointState[0];
            }
            else
            {
                GameRoundInitializationState.MutationPointState[] array = new GameRoundInitializationState.MutationPointState[num];
                for (int i = 0; i < num; i++)
                {
                    ref GameRoundInitializationState.MutationPointState ptr = ref array[i];
                    ptr = Unity.GeneratedNetworkCode._ReadMutationPointState_GameRoundInitializationState(reader);
                }
                result = array;
            }
            return result;
        }

        /// <summary>
        /// Another writer with the same layout as _WriteArrayString_None; _ReadArrayString_None
        /// reads its bytes back.
        /// </summary>
        public static void ____WriteArrayString_None(NetworkWriter writer, string[] value)
        {
            bool flag = value == null;
            if (flag)
            {
                writer.Write((ushort)0);
            }
            else
            {
                ushort num = (ushort)value.Length;
                writer.Write(num);
                for (ushort num2 = 0; num2 < value.Length; num2 += 1)
                {
                    writer.Write(value[(int)num2]);
                }
            }
        }

        /// <summary>
        /// Name is written before Points, and the reader depends on that order.
        /// </summary>
        public static void _WriteMutationPointState_GameRoundInitializationState(NetworkWriter writer, GameRoundInitializationState.MutationPointState value)
        {
            writer.Write(value.Name);
            writer.WritePackedUInt32((uint)value.Points);
        }

        /// <summary>
        /// A null array goes out as count 0, so it arrives as an empty array from
        /// _ReadArrayMutationPointState_None.
        /// </summary>
        public static void _WriteArrayMutationPointState_None(NetworkWriter writer, GameRoundInitializationState.MutationPointState[] value)
        {
            bool flag = value == null;
            if (flag)
            {
                writer.Write((ushort)0);
            }
            else
            {
                ushort num = (ushort)value.Length;
                writer.Write(num);
                for (ushort num2 = 0; num2 < value.Length; num2 += 1)
                {
                    Unity.GeneratedNetworkCode._WriteMutationPointState_GameRoundInitializationState(writer, value[(int)num2]);
                }
            }
        }

        /// <summary>
        /// UnitType arrives as a fixed four-byte int and Score as a packed uint that stays
        /// unsigned. Name comes last, matching _WritePlayerScoreData_None.
        /// </summary>
        public static PlayerScoreData _ReadPlayerScoreData_None(NetworkReader reader)
        {
            return new PlayerScoreData
            {
                UnitType = (UnitType)reader.ReadInt32(),
                Score = reader.ReadPackedUInt32(),
                Name = reader.ReadString()
            };
        }

        /// <summary>
        /// Reads a count-prefixed list of PlayerScoreData items, each decoded by
        /// _ReadPlayerScoreData_None. A zero count gives an empty array.
        /// </summary>
        public static PlayerScoreData[] _ReadArrayPlayerScoreData_None(NetworkReader reader)
        {
            int num = (int)reader.ReadUInt16();
            bool flag = num == 0;
            PlayerScoreData[] result;
            if (flag)
            {
                result = new PlayerScoreData[0];
            }
            else
            {
                PlayerScoreData[] array = new PlayerScoreData[num];
                for (int i = 0; i < num; i++)
                {
                    ref PlayerScoreData ptr = ref array[i];
                    ptr = Unity.GeneratedNetworkCode._ReadPlayerScoreData_None(reader);
                }
                result = array;
            }
            return result;
        }

        /// <summary>
        /// Decodes in the order _WriteRoundOverData_None writes: the monster score list, the
        /// monster player ids, the army score list and the local score. The scalar fields and the
        /// reward follow. TimeToNextRound and DelayScoreScreen are plain floats, while
        /// LocalPlayerRankPosition is packed.
        /// </summary>
        public static RoundOverData _ReadRoundOverData_None(NetworkReader reader)
        {
            return new RoundOverData
            {
                TopMonstersData = Unity.GeneratedNetworkCode._ReadArrayPlayerScoreData_None(reader),
                TopMonsterPlayerIds = GeneratedNetworkCode._ReadArrayString_None(reader),
                TopArmyData = Unity.GeneratedNetworkCode._ReadArrayPlayerScoreData_None(reader),
                LocalData = Unity.GeneratedNetworkCode._ReadPlayerScoreData_None(reader),
                TimeToNextRound = reader.ReadSingle(),
                LocalPlayerRankPosition = (int)reader.ReadPackedUInt32(),
                DidMonstersWin = reader.ReadBoolean(),
                GainedRewards = Unity.GeneratedNetworkCode._ReadReward_None(reader),
                DelayScoreScreen = reader.ReadSingle(),
                DidMyTeamWin = reader.ReadBoolean()
            };
        }

        /// <summary>
        /// Score is already a uint, so it is packed without the cast the int fields elsewhere need.
        /// </summary>
        public static void _WritePlayerScoreData_None(NetworkWriter writer, PlayerScoreData value)
        {
            writer.Write((int)value.UnitType);
            writer.WritePackedUInt32(value.Score);
            writer.Write(value.Name);
        }

        /// <summary>
        /// A null array goes out as count 0 and is read back as an empty array.
        /// </summary>
        public static void _WriteArrayPlayerScoreData_None(NetworkWriter writer, PlayerScoreData[] value)
        {
            bool flag = value == null;
            if (flag)
            {
                writer.Write((ushort)0);
            }
            else
            {
                ushort num = (ushort)value.Length;
                writer.Write(num);
                for (ushort num2 = 0; num2 < value.Length; num2 += 1)
                {
                    Unity.GeneratedNetworkCode._WritePlayerScoreData_None(writer, value[(int)num2]);
                }
            }
        }

        /// <summary>
        /// Same encoding as _WriteArrayString_None. _WriteRoundOverData_None uses it for
        /// TopMonsterPlayerIds, which _ReadRoundOverData_None reads back with
        /// _ReadArrayString_None.
        /// </summary>
        public static void _____WriteArrayString_None(NetworkWriter writer, string[] value)
        {
            bool flag = value == null;
            if (flag)
            {
                writer.Write((ushort)0);
            }
            else
            {
                ushort num = (ushort)value.Length;
                writer.Write(num);
                for (ushort num2 = 0; num2 < value.Length; num2 += 1)
                {
                    writer.Write(value[(int)num2]);
                }
            }
        }

        /// <summary>
        /// Same encoding as _WriteArrayPlayerScoreData_None. It writes TopArmyData, which the
        /// reader decodes with _ReadArrayPlayerScoreData_None.
        /// </summary>
        public static void ______WriteArrayPlayerScoreData_None(NetworkWriter writer, PlayerScoreData[] value)
        {
            bool flag = value == null;
            if (flag)
            {
                writer.Write((ushort)0);
            }
            else
            {
                ushort num = (ushort)value.Length;
                writer.Write(num);
                for (ushort num2 = 0; num2 < value.Length; num2 += 1)
                {
                    Unity.GeneratedNetworkCode._WritePlayerScoreData_None(writer, value[(int)num2]);
                }
            }
        }

        /// <summary>
        /// Each line must keep its position relative to _ReadRoundOverData_None. For example,
        /// swapping the two score-list writes would put army scores into TopMonstersData on the
        /// receiving side.
        /// </summary>
        public static void _WriteRoundOverData_None(NetworkWriter writer, RoundOverData value)
        {
            Unity.GeneratedNetworkCode._WriteArrayPlayerScoreData_None(writer, value.TopMonstersData);
            GeneratedNetworkCode._____WriteArrayString_None(writer, value.TopMonsterPlayerIds);
            Unity.GeneratedNetworkCode.______WriteArrayPlayerScoreData_None(writer, value.TopArmyData);
            Unity.GeneratedNetworkCode._WritePlayerScoreData_None(writer, value.LocalData);
            // Written as a plain float, so the reader uses ReadSingle rather than a packed read.
            writer.Write(value.TimeToNextRound);
            writer.WritePackedUInt32((uint)value.LocalPlayerRankPosition);
            writer.Write(value.DidMonstersWin);
            Unity.GeneratedNetworkCode._WriteReward_None(writer, value.GainedRewards);
            writer.Write(value.DelayScoreScreen);
            writer.Write(value.DidMyTeamWin);
        }

        /// <summary>
        /// Type and AffectingAbility arrive as fixed four-byte ints and AffectingUnitId as a packed
        /// uint.
        /// </summary>
        public static UnitState _ReadUnitState_None(NetworkReader reader)
        {
            return new UnitState
            {
                Type = (UnitStateType)reader.ReadInt32(),
                AffectingAbility = (AbilityType)reader.ReadInt32(),
                AffectingUnitId = reader.ReadPackedUInt32()
            };
        }

        /// <summary>
        /// A zero count gives an empty array; otherwise each UnitState is decoded in turn by
        /// _ReadUnitState_None.
        /// </summary>
        public static UnitState[] _ReadArrayUnitState_None(NetworkReader reader)
        {
            int num = (int)reader.ReadUInt16();
            bool flag = num == 0;
            UnitState[] result;
            if (flag)
            {
                result = new UnitState[0];
            }
            else
            {
                UnitState[] array = new UnitState[num];
                for (int i = 0; i < num; i++)
                {
                    ref UnitState ptr = ref array[i];
                    ptr = Unity.GeneratedNetworkCode._ReadUnitState_None(reader);
                }
                result = array;
            }
            return result;
        }

        /// <summary>
        /// The order Type, AffectingAbility, AffectingUnitId must match _ReadUnitState_None.
        /// </summary>
        public static void _WriteUnitState_None(NetworkWriter writer, UnitState value)
        {
            writer.Write((int)value.Type);
            writer.Write((int)value.AffectingAbility);
            writer.WritePackedUInt32(value.AffectingUnitId);
        }

        /// <summary>
        /// A null array goes out as count 0 and arrives as an empty array.
        /// </summary>
        public static void _WriteArrayUnitState_None(NetworkWriter writer, UnitState[] value)
        {
            bool flag = value == null;
            if (flag)
            {
                writer.Write((ushort)0);
            }
            else
            {
                ushort num = (ushort)value.Length;
                writer.Write(num);
                for (ushort num2 = 0; num2 < value.Length; num2 += 1)
                {
                    Unity.GeneratedNetworkCode._WriteUnitState_None(writer, value[(int)num2]);
                }
            }
        }

        /// <summary>
        /// A ushort count, then the bytes; a null array is sent as empty, the same as
        /// _WriteArrayString_None does.
        /// </summary>
        public static byte[] _ReadArrayByte_None(NetworkReader reader)
        {
            int num = (int)reader.ReadUInt16();
            // There is no zero-count branch here because new byte[0] is already an empty, non-null
            // array.
            byte[] array = new byte[num];
            for (int i = 0; i < num; i++)
            {
                // Reads one byte per element, mirroring the single-byte writes in
                // _WriteArrayByte_None.
                array[i] = reader.ReadByte();
            }
            return array;
        }

        public static void _WriteArrayByte_None(NetworkWriter writer, byte[] value)
        {
            // Null counts as length 0, so the loop below never indexes a null array.
            ushort num = (ushort)(value == null ? 0 : value.Length);
            writer.Write(num);
            // For the array {7, 9} this writes the ushort 2 and then the bytes 7 and 9.
            for (ushort i = 0; i < num; i += 1)
            {
                writer.Write(value[(int)i]);
            }
        }
    }
}
