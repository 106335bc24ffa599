using System.Collections;

using UnityEngine;

using Assets.Scripts.Data;

/// <summary>
/// Sparse grid of tile values with a read side and a write side; writes go to the write side and
/// only become visible to readers after Flush swaps them.
/// </summary>
public class AstarInfluenceMask {
    private readonly int _width;
    private readonly int _depth;

    private float _gridValue;
    private BitArray _writeRelevanceMask;
    private BitArray _readRelevanceMask;
    private readonly PrimitiveDoubleBuffer<float> _values;
    private readonly int[] _valueIndexes;
    private int _valueIndexesLengthRead;
    private int _valueIndexesLengthWrite;

    public AstarInfluenceMask(int width, int depth) {
        LastRefresh = 0f;
        _width = width;
        _depth = depth;
        // One slot per tile, row-major: a 4 by 3 mask holds 12 tiles, and tile (1, 2) is index 1 +
        // 2 * 4 = 9.
        var length = width * depth;
        _writeRelevanceMask = new BitArray(length);
        _readRelevanceMask = new BitArray(length);
        _values = new PrimitiveDoubleBuffer<float>(length);
        // Holds each tile index written since the last Flush, in first-write order, so loops can
        // visit touched tiles instead of the whole grid.
        _valueIndexes = new int[length];
    }

    public float LastRefresh { get; set; }
    public int Width {
        get { return _width; }
    }
    public int Depth {
        get { return _depth; }
    }
    public int[] ValueIndexes {
        get { return _valueIndexes; }
    }
    public int ValueIndexesLength {
        get { return _valueIndexesLengthRead; }
    }

    /// <summary>
    /// Keeps the smaller of the stored and new value when min is true, else the larger; the first
    /// write to a tile in a pass always wins.
    /// </summary>
    public void CombineTileValue(int x, int y, float value, bool min = true) {
        if (value == 0.0f) {
            // Assume that the initial value is 0.0f
            // Therefore zero values should be ignored
            return;
        }
        // Assume the graph is a grid graph
        var tileIndex = x + (y * _width);
        // Checks the write mask, so the comparison below only applies to tiles already written in
        // this pass.
        if (!_writeRelevanceMask[tileIndex]) {
            // Assume that the initial value is 0.0f
            // Therefore, always overwrite the value if does not exist
            // Overwritten value could be either greater or lesser
            // The value will be checked in the next iteration only if its index is satisfied
            this[tileIndex] = value;
        } else if (min && _values.GetWriteValue(tileIndex) > value) {
            this[tileIndex] = value;
        } else if (!min && _values.GetWriteValue(tileIndex) < value) {
            this[tileIndex] = value;
        }
    }

    /// <summary>
    /// Skips the relevance check, so it can return a value left over from an earlier pass on a tile
    /// not written since.
    /// </summary>
    public float CheapGet(int tileIndex, bool isRead = true) {
        return isRead ? _values[tileIndex] : _values.GetWriteValue(tileIndex);
    }

    public float this[int tileIndex] {
        // Tiles not written before the last Flush read as 0.
        get { return ContainsIndex(tileIndex) ? CheapGet(tileIndex) : 0f; }
        set {
            // A tile is appended to the index list only on its first write per pass, so the list
            // never holds duplicates and never exceeds width * depth entries.
            if (!ContainsIndex(tileIndex, false)) {
                _valueIndexes[_valueIndexesLengthWrite] = tileIndex;
                _valueIndexesLengthWrite++;
                // Assumed that the initial value does not need to be checked
                // Because tile influences are always added, not subtracted
                _writeRelevanceMask[tileIndex] = true;
            }
            _values[tileIndex] = value;
        }
    }

    /// <summary>
    /// Defaults to the read side; pass false to ask about tiles written since the last Flush.
    /// </summary>
    public bool ContainsIndex(int index, bool isRead = true) {
        return isRead ? _readRelevanceMask[index] : _writeRelevanceMask[index];
    }

    /// <summary>
    /// Publishes the write side: its values, index count and relevance become readable, and the new
    /// write side starts empty.
    /// </summary>
    public void Flush() {
        _values.SwapBuffers();
        _valueIndexesLengthRead = _valueIndexesLengthWrite;
        _valueIndexesLengthWrite = 0;
        // The masks are swapped rather than copied, and only the new write mask is cleared, so the
        // published relevance survives.
        var temp = _readRelevanceMask;
        _readRelevanceMask = _writeRelevanceMask;
        _writeRelevanceMask = temp;
        _writeRelevanceMask.SetAll(false);
    }

    /// <summary>
    /// Drops relevance and counts on both sides, so every tile reads as 0; stored values stay but
    /// are unreachable until rewritten.
    /// </summary>
    public void Clear() {
        _valueIndexesLengthRead = 0;
        _valueIndexesLengthWrite = 0;
        _readRelevanceMask.SetAll(false);
        _writeRelevanceMask.SetAll(false);
    }

    /// <summary>
    /// Copy from a mask to another
    /// </summary>
    public static void CopyMask(AstarInfluenceMask copy, InfluenceMapApplication mask) {
        // Flush so the readMask is initialized
        copy.Flush();
        var mask0 = mask.Mask;

        // This count is reset by the first write in the loop below, and the setter then rebuilds
        // it, so after that loop it equals the source count.
        copy._valueIndexesLengthWrite = mask0._valueIndexesLengthRead;
        var maskLength = mask0._readRelevanceMask.Length;
        copy._writeRelevanceMask.SetAll(false);

        for (var i = 0; i < maskLength; i++) {
            var relevant = mask0._readRelevanceMask[i];
            if (!relevant)
                continue;
            copy._writeRelevanceMask[i] = true;
        }

        // Source values are read from its read side, so the source must have been flushed after
        // its last writes.
        for (var i = 0; i < mask0._valueIndexesLengthRead; i++) {
            var valueIndex = mask0._valueIndexes[i];
            copy._valueIndexes[i] = valueIndex;
            // Each copied value is scaled once by the application multiplier, e.g. 0.5 * 2 = 1.
            copy[valueIndex] = mask0[valueIndex] * mask.Multiplier;
        }

        // The second Flush makes the copied, scaled values readable on the copy.
        copy.Flush();
    }

    /// <summary>
    ///  Combine the values of the second mask with the first one
    ///  and store the result in the first mask
    /// </summary>
    public static void CombineMasks(AstarInfluenceMask first, InfluenceMapApplication second) {
        // Optimize: Only need to check the index of the mask with less indices
        // And check if it exists in the other mask.

        // Assume that the masks have the same width and depth
        var mask1 = second.Mask;
        // Preprocess: Separate the loop based on the lesser mask
        AstarInfluenceMask mask0, mask1_;
        // The multiplier follows its mask through the swap: the first mask always uses 1, the
        // application's mask uses its own multiplier.
        float multiplier0, multiplier1;
        // Looping over the mask with fewer touched tiles is enough, because only tiles present in
        // both masks are combined.
        if (first.ValueIndexesLength < mask1.ValueIndexesLength) {
            mask0 = first;
            multiplier0 = 1f;
            mask1_ = mask1;
            multiplier1 = second.Multiplier;
        }
        else {
            mask0 = mask1;
            multiplier0 = second.Multiplier;
            mask1_ = first;
            multiplier1 = 1f;
        }

        var indices = mask0.ValueIndexes;

        for (var i = 0; i < mask0.ValueIndexesLength; i++) {
            var tileIndex = indices[i];
            // A tile absent from the larger mask reads as 0 and is skipped, so it stays out of the
            // result.
            if (mask1_[tileIndex] == 0f)
                continue;
            var value0 = mask0[tileIndex] * multiplier0;
            var value1 = mask1_[tileIndex] * multiplier1;
            // Keeps the smaller scaled value, e.g. 3 and 0.8 * 2 = 1.6 give 1.6.
            first[tileIndex] = (value0 > value1) ? value1 : value0;
        }

        // Only tiles written in this loop stay readable after the Flush; tiles that were only in
        // the first mask are dropped.
        first.Flush();
    }
}
