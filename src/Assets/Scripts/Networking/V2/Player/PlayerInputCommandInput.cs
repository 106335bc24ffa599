/*
 * Defines two network messages. PlayerInputCommandInput carries one frame of player input:
 * movement angle, rotation, button flags and an optional target, plus the client's rendered frame
 * and interpolation amount. PlayerInputCommandState carries velocity, position, rotation, ability
 * cooldowns and capacities, and temporal stat modifiers. Each class keeps a private bit mask, and
 * its property setters add a bit whenever a value differs from that field's empty value.
 * WriteInternal sends the mask byte and then only the flagged fields, in a fixed order.
 * ReadInternal reads the mask, takes the same fields in the same order, and restores the empty
 * value for every field whose bit is clear.
 */
using System;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking.V2.Player
{
    [NoNeedToSkip]
    public class PlayerInputCommandInput : CobraNetworkSerializedObject
    {
        /// <summary>
        /// Bit flags packed into Commands, so several can be set at once; the constructor ORs
        /// together every value it is given.
        /// </summary>
        [Flags]
        public enum InputCommandType : short
        {
            None = 0,
            Fire1 = 1,
            Fire2 = 1 << 1,
            Fire3 = 1 << 2,
            Tap = 1 << 3
        }

        #region Network Write

        /// <summary>
        /// One bit per optional field in the serialized form; WriteInternal sends it as the leading
        /// byte and ReadInternal uses it to know which fields follow.
        /// </summary>
        [Flags]
        private enum UnitNetworkDataType : byte
        {
            None = 0,
            MovementAngle = 1 << 0,
            Rotation = 1 << 1,
            Commands = 1 << 2,
            ArtillertyTarget = 1 << 3
        }

        #endregion

        /// <summary>
        /// Bits are only ever added by the setters and nothing here removes one, so once a field is
        /// flagged it keeps being written even if its value later returns to empty.
        /// </summary>
        private UnitNetworkDataType _modifiedBitMask;

        /// <summary>
        /// ORs each command into Commands, so Fire1 and Tap give 1 | 8 = 9. Copies the rendered
        /// frame and interpolation amount from NetworkedPlayerStateManager.Instance at the moment
        /// of construction. Passing 32767 for an angle leaves that angle's bit clear.
        /// </summary>
        public PlayerInputCommandInput(short movementAngle, short rotation, params InputCommandType[] commands)
        {
            ClientOnlyMovementMagnitude = 1f;
            MovementAngle = movementAngle;
            Rotation = rotation;
            // Starting from zero means Commands is flagged only if some passed command is
            // non-zero; with no commands it stays unflagged.
            Commands = 0;

            foreach (InputCommandType commandType in commands)
            {
                Commands |= (short)commandType;
            }

            ClientRenderFrame = NetworkedPlayerStateManager.Instance.ClientRenderedFrame;
            ClientFrameInterpolationAmount = NetworkedPlayerStateManager.Instance.ClientLerpAmount;
        }

        /// <summary>
        /// Reset stores the empty values through the setters without setting any mask bit, so a
        /// fresh instance writes nothing optional; ClientRenderFrame stays 0 until ReadInternal
        /// fills it.
        /// </summary>
        public PlayerInputCommandInput()
        {
            ClientOnlyMovementMagnitude = 1f;
            Reset();
        }

        /// <summary>
        /// Sent on every write after the optional fields, together with
        /// ClientFrameInterpolationAmount, whatever the mask holds.
        /// </summary>
        public int ClientRenderFrame { get; private set; }

        public float ClientFrameInterpolationAmount { get; private set; }
        /// <summary>
        /// Takes no part in WriteInternal or ReadInternal, so it never leaves this instance; both
        /// constructors start it at 1.
        /// </summary>
        public float ClientOnlyMovementMagnitude { get; set; }

        private Vector2 _target;
        /// <summary>
        /// Only a non-zero target sets the ArtillertyTarget bit, so Vector2.zero means no target;
        /// it is also what ReadInternal restores when the bit is clear.
        /// </summary>
        public Vector2 Target
        {
            get { return _target; }
            set
            {
                _target = value;
                if (_target != Vector2.zero)
                {
                    _modifiedBitMask |= UnitNetworkDataType.ArtillertyTarget;
                }
            }
        }

        private short _movementAngle;
        /// <summary>
        /// 32767 (short.MaxValue) is the no-movement value tested by HasMovementData,
        /// CalculateMovementDirection and ReadInternal; any other value sets the MovementAngle bit.
        /// </summary>
        public short MovementAngle
        {
            get { return _movementAngle; }
            set
            {
                _movementAngle = value;
                if (_movementAngle != 32767)
                {
                    _modifiedBitMask |= UnitNetworkDataType.MovementAngle;
                }
            }
        }

        private short _commands;
        /// <summary>
        /// The Fire and Tap setters all assign through here, so pressing any button flags Commands
        /// for sending; assigning zero leaves the mask as it was.
        /// </summary>
        public short Commands
        {
            get { return _commands; }
            set
            {
                _commands = value;
                if (_commands != 0)
                {
                    _modifiedBitMask |= UnitNetworkDataType.Commands;
                }
            }
        }

        private short _rotation;
        /// <summary>
        /// Uses the same 32767 empty value as MovementAngle; HasRotationData checks for it.
        /// </summary>
        public short Rotation
        {
            get { return _rotation; }
            set
            {
                _rotation = value;
                if (Rotation != 32767)
                {
                    _modifiedBitMask |= UnitNetworkDataType.Rotation;
                }
            }
        }

        /// <summary>
        /// Target is left unchanged here, and the setters' own checks mean these empty values add
        /// no mask bits.
        /// </summary>
        public void Reset()
        {
            Rotation = 32767;
            MovementAngle = 32767;
            Commands = 0;
        }

        #region Properties

        /// <summary>
        /// Tests the values themselves, not the mask, and is true if any optional field is
        /// non-empty.
        /// </summary>
        public bool DoesContainData => MovementAngle != 32767
            || Target != Vector2.zero || Rotation != 32767 || Commands != 0;

        public bool HasMovementData => MovementAngle != 32767;

        public bool HasRotationData => Rotation != 32767;

        public Vector3 TargetAsVector3 => Target.AsVector3();

        public Vector3 MovementDirection => CalculateMovementDirection();

        /// <summary>
        /// Rotates Forward about Up by MovementAngle degrees. With Unity's y-up, z-forward axes, an
        /// angle of 90 gives about (1, 0, 0). Without movement data it returns zero.
        /// </summary>
        private Vector3 CalculateMovementDirection()
        {
            var result = Vector3Util.Zero;
            if (MovementAngle != 32767)
            {
                result = Quaternion.AngleAxis(MovementAngle, Vector3Util.Up) * Vector3Util.Forward;
                // Forces the direction onto the horizontal plane.
                result.y = 0;
            }
            return result;
        }

        /// <summary>
        /// Maps a FireType to its flag property; any value other than Fire1, Fire2 or Fire3 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool IsFirePressed(FireType fireType)
        {
            switch (fireType)
            {
                case FireType.Fire1:
                    return IsFire1;
                case FireType.Fire2:
                    return IsFire2;
                case FireType.Fire3:
                    return IsFire3;
                default:
                    throw new ArgumentOutOfRangeException("fireType", fireType, null);
            }
        }

        /// <summary>
        /// The getter tests the single Fire1 bit. The setter ORs the bit in, or ANDs with its
        /// complement, so the other flags keep their values; for example, Commands 9 with IsFire1
        /// set to false becomes 8.
        /// </summary>
        public bool IsFire1
        {
            get { return ((Commands & (short) InputCommandType.Fire1) == (short) InputCommandType.Fire1); }
            set
            {
                if (value)
                {
                    Commands |= (short) InputCommandType.Fire1;
                }
                else
                {
                    Commands &= (short) ~InputCommandType.Fire1;
                }
            }
        }
        /// <summary>
        /// Same bit logic as IsFire1, for the value 2.
        /// </summary>
        public bool IsFire2
        {
            get { return ((Commands & (short)InputCommandType.Fire2) == (short)InputCommandType.Fire2); }
            set
            {
                if (value)
                {
                    Commands |= (short)InputCommandType.Fire2;
                }
                else
                {
                    Commands &= (short)~InputCommandType.Fire2;
                }
            }
        }
        public bool IsFire3
        {
            get { return ((Commands & (short)InputCommandType.Fire3) == (short)InputCommandType.Fire3); }
            set
            {
                if (value)
                {
                    Commands |= (short)InputCommandType.Fire3;
                }
                else
                {
                    Commands &= (short)~InputCommandType.Fire3;
                }
            }
        }
        /// <summary>
        /// Tap is the value 8, the highest defined flag; it is set and cleared the same way as the
        /// fire flags.
        /// </summary>
        public bool DidTap
        {
            get { return ((Commands & (short)InputCommandType.Tap) == (short)InputCommandType.Tap); }
            set
            {
                if (value)
                {
                    Commands |= (short)InputCommandType.Tap;
                }
                else
                {
                    Commands &= (short)~InputCommandType.Tap;
                }
            }
        }

        #endregion

        #region Network Read Write

        /// <summary>
        /// Wire order is the mask byte; then Commands, MovementAngle, Rotation and Target, each
        /// only if flagged; then the frame int and the interpolation float, always. ReadInternal
        /// relies on exactly this order.
        /// </summary>
        protected override void WriteInternal(NetworkWriter writer)
        {
            writer.Write((byte)_modifiedBitMask);

            if (HasNetworkDataFlag(UnitNetworkDataType.Commands))
            {
                // Only the low byte of Commands is sent; the defined flags 1, 2, 4 and 8 all fit
                // in it.
                writer.Write((byte)Commands);
            }

            if (HasNetworkDataFlag(UnitNetworkDataType.MovementAngle))
            {
                writer.Write(MovementAngle);
            }
            if (HasNetworkDataFlag(UnitNetworkDataType.Rotation))
            {
                writer.Write(Rotation);
            }
            if (HasNetworkDataFlag(UnitNetworkDataType.ArtillertyTarget))
            {
                writer.Write(Target);
            }

            writer.Write(ClientRenderFrame);
            writer.Write(ClientFrameInterpolationAmount);
        }

        /// <summary>
        /// Assigns the backing fields directly, so the setters cannot change the mask just read.
        /// Each absent field gets its empty value (0, 32767 or Vector2.zero), leaving the object as
        /// if its setter had never been given data.
        /// </summary>
        protected override void ReadInternal(NetworkReader reader)
        {
            _modifiedBitMask = (UnitNetworkDataType)reader.ReadByte();

            if (HasNetworkDataFlag(UnitNetworkDataType.Commands))
            {
                // Reads back the single byte that WriteInternal wrote for Commands.
                _commands = reader.ReadByte();
            }
            else
            {
                _commands = 0;
            }

            if (HasNetworkDataFlag(UnitNetworkDataType.MovementAngle))
            {
                _movementAngle = reader.ReadInt16();
            }
            else
            {
                _movementAngle = 32767;
            }

            if (HasNetworkDataFlag(UnitNetworkDataType.Rotation))
            {
                _rotation = reader.ReadInt16();
            }
            else
            {
                _rotation = 32767;
            }

            if (HasNetworkDataFlag(UnitNetworkDataType.ArtillertyTarget))
            {
                _target = reader.ReadVector2();
            }
            else
            {
                _target = Vector2.zero;
            }

            ClientRenderFrame = reader.ReadInt32();
            ClientFrameInterpolationAmount = reader.ReadSingle();
        }

        #endregion

        /// <summary>
        /// Frame comes from the base class; Target and the client frame fields are not shown.
        /// </summary>
        public override string ToString()
        {
            return
                $"Frame: {Frame} MovementAngle: {MovementAngle}, Commands: {Commands}, Rotation: {Rotation}";
        }

        /// <summary>
        /// True when every bit in flag is set; every caller passes a single-bit flag.
        /// </summary>
        private bool HasNetworkDataFlag(UnitNetworkDataType flag)
        {
            return ((_modifiedBitMask & flag) == flag);
        }
    }

    /// <summary>
    /// Uses the same mask-then-fields scheme as PlayerInputCommandInput. The bit order in the enum
    /// differs from the wire order, which WriteInternal and ReadInternal define.
    /// </summary>
    public class PlayerInputCommandState : CobraNetworkSerializedObject
    {
        #region Network Write

        [Flags]
        private enum PlayerInputCommandResultFieldMask : byte
        {
            None = 0,
            Velocity = 1 << 0,
            Position = 1 << 1,
            Rotation = 1 << 2,
            AbilityCooldowns = 1 << 3,
            TemporalStatModifiers = 1 << 4,
            AbilityCapacities = 1 << 5,
        }

        #endregion

        #region Fields

        /// <summary>
        /// Filled only by the setters; a freshly constructed instance has None, so it writes just
        /// the mask byte.
        /// </summary>
        private PlayerInputCommandResultFieldMask _modifiedBitMask;

        private Vector2 _velocity;
        private Vector2 _position;
        private float _rotation;
        private float[] _abilityCooldowns;
        private float[] _abilityCapacities;
        private UnitTemporalStatModifier[] _temporalStatModifiers;
        #endregion

        #region Constructors

        public PlayerInputCommandState()
        {
        }

        #endregion

        #region Helpers

        private bool IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask flag)
        {
            return (_modifiedBitMask & flag) == flag;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Zero velocity, position or rotation is not flagged and not sent; ReadInternal restores
        /// zero, so the value survives the round trip anyway.
        /// </summary>
        public Vector2 Velocity
        {
            get { return _velocity; }
            set
            {
                _velocity = value;
                if (_velocity != Vector2.zero)
                {
                    _modifiedBitMask |= PlayerInputCommandResultFieldMask.Velocity;
                }
            }
        }

        public Vector2 Position
        {
            get { return _position; }
            set
            {
                _position = value;
                if (_position != Vector2.zero)
                {
                    _modifiedBitMask |= PlayerInputCommandResultFieldMask.Position;
                }
            }
        }

        public float Rotation
        {
            get { return _rotation; }
            set
            {
                _rotation = value;
                if (_rotation != 0)
                {
                    _modifiedBitMask |= PlayerInputCommandResultFieldMask.Rotation;
                }
            }
        }

        /// <summary>
        /// Stores any array but flags it only when it has exactly 3 entries. Any other non-empty
        /// length logs an error and stays local, and null or empty is never flagged.
        /// </summary>
        public float[] AbilityCooldowns
        {
            get { return _abilityCooldowns; }
            set
            {
                _abilityCooldowns = value;
                if (_abilityCooldowns != null && _abilityCooldowns.Length > 0)
                {
                    if (_abilityCooldowns.Length != 3)
                    {
                        Debug.LogErrorFormat("Expecting exactly {0} ability cooldowns",
                            3);
                        return;
                    }
                    _modifiedBitMask |= PlayerInputCommandResultFieldMask.AbilityCooldowns;
                }
            }
        }

        /// <summary>
        /// Same rule as AbilityCooldowns: only a 3-entry array is flagged for sending.
        /// </summary>
        public float[] AbilityCapacities
        {
            get { return _abilityCapacities; }
            set
            {
                _abilityCapacities = value;
                if (_abilityCapacities != null && _abilityCapacities.Length > 0)
                {
                    if (_abilityCapacities.Length != 3)
                    {
                        Debug.LogErrorFormat("Expecting exactly {0} ability capacities", 3);
                        return;
                    }
                    _modifiedBitMask |= PlayerInputCommandResultFieldMask.AbilityCapacities;
                }
            }
        }

        /// <summary>
        /// Flags any non-empty array; the setter places no limit on its length.
        /// </summary>
        public UnitTemporalStatModifier[] TemporalStatModifiers
        {
            get { return _temporalStatModifiers; }
            set
            {
                _temporalStatModifiers = value;
                if (_temporalStatModifiers != null && _temporalStatModifiers.Length > 0)
                {
                    _modifiedBitMask |= PlayerInputCommandResultFieldMask.TemporalStatModifiers;
                }
            }
        }

        #endregion

        #region Network Read Write

        /// <summary>
        /// Wire order is the mask; then Velocity, Position and Rotation; then TemporalStatModifiers
        /// as a count byte followed by entries; then 3 cooldown floats and 3 capacity floats.
        /// ReadInternal reads in this same order.
        /// </summary>
        protected override void WriteInternal(NetworkWriter writer)
        {
            writer.Write((byte)_modifiedBitMask);

            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.Velocity))
            {
                writer.Write(Velocity);
            }

            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.Position))
            {
                writer.Write(Position);
            }

            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.Rotation))
            {
                writer.Write(Rotation);
            }

            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.TemporalStatModifiers))
            {
                // The bit stays set if the array is later replaced by null or an empty one, so
                // this writes a count of 0, which the reader turns into null.
                if (TemporalStatModifiers == null || TemporalStatModifiers.Length == 0)
                {
                    writer.Write((byte) 0);
                }
                else
                {
                    writer.Write((byte)TemporalStatModifiers.Length);
                    foreach (var tm in TemporalStatModifiers)
                    {
                        tm.Write(writer);
                    }
                }
            }

            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.AbilityCooldowns))
            {
                // No count is written, because the setter only flags a 3-element array and
                // ReadInternal always reads exactly 3 floats.
                foreach (var ability in AbilityCooldowns)
                {
                    writer.Write(ability);
                }
            }

            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.AbilityCapacities))
            {
                foreach (var capacity in AbilityCapacities)
                {
                    writer.Write(capacity);
                }
            }
        }

        #endregion

        /// <summary>
        /// Linear search that returns the first modifier of the given type, or null when the array
        /// is null or holds no match; the nullable return makes the result a copy of the element.
        /// </summary>
        public UnitTemporalStatModifier? GetTemporalStatModifier(TemporalStatModifierType type)
        {
            if (_temporalStatModifiers == null)
            {
                return null;
            }
            foreach (var temporalStatModifier in _temporalStatModifiers)
            {
                if (temporalStatModifier.StatModifierType == type)
                {
                    return temporalStatModifier;
                }
            }
            return null;
        }

        /// <summary>
        /// Unwraps GetTemporalStatModifier and returns 0 when no modifier of that type is present.
        /// </summary>
        public float GetTemporalStatModifierValue(TemporalStatModifierType type)
        {
            var modifier = GetTemporalStatModifier(type);
            if (modifier == null)
            {
                return 0f; // Baseline value is zero
            } else
            {
                return modifier.Value.Modifier;
            }
        }

        /// <summary>
        /// Follows WriteInternal's order and fills the backing fields directly, so the mask keeps
        /// exactly what was received; absent fields get their defaults.
        /// </summary>
        protected override void ReadInternal(NetworkReader reader)
        {
            _modifiedBitMask = (PlayerInputCommandResultFieldMask)reader.ReadByte();

            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.Velocity))
            {
                _velocity = reader.ReadVector2();
            }
            else
            {
                _velocity = Vector2.zero;
            }

            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.Position))
            {
                _position = reader.ReadVector2();
            }
            else
            {
                _position = Vector2.zero;
            }

            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.Rotation))
            {
                _rotation = reader.ReadSingle();
            }
            else
            {
                _rotation = 0f;
            }

            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.TemporalStatModifiers))
            {
                // A count of 0 decodes to null, the same result as when the bit is clear.
                var count = reader.ReadByte();
                if (count > 0)
                {
                    _temporalStatModifiers = new UnitTemporalStatModifier[count];
                    for (int i = 0; i < count; i++)
                    {
                        UnitTemporalStatModifier tm = new UnitTemporalStatModifier();
                        tm.Read(reader);
                        // The property returns the array allocated just above, so this fills it in
                        // place.
                        TemporalStatModifiers[i] = tm;
                    }
                }
                else
                {
                    _temporalStatModifiers = null;
                }
            }
            else
            {
                _temporalStatModifiers = null;
            }

            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.AbilityCooldowns))
            {
                _abilityCooldowns = new float[3];
                for (int i = 0; i < 3; i++)
                {
                    AbilityCooldowns[i] = reader.ReadSingle();
                }
            }
            else
            {
                // Cooldowns missing from the message become three zeros rather than null.
                _abilityCooldowns = new float[3];
            }

            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.AbilityCapacities))
            {
                _abilityCapacities = new float[3];
                for (int i = 0; i < 3; i++)
                {
                    _abilityCapacities[i] = reader.ReadSingle();
                }
            }
            else
            {
                // Capacities missing from the message become three PositiveInfinity values, unlike
                // cooldowns, which default to zero.
                _abilityCapacities = new float[3];
                for (int i = 0; i < 3; i++)
                {
                    _abilityCapacities[i] = Single.PositiveInfinity;
                }
            }

        }
    }
}
