// Stand-in for CodeStage Anti-Cheat's ObscuredInt: holds the int plainly (no memory encryption).
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>, IComparable<ObscuredInt>
    {
        /// <summary>
        /// The plain int is what gets serialized; the real type stores an encrypted value and its
        /// key.
        /// </summary>
        [SerializeField] private int value;

        private ObscuredInt(int value) { this.value = value; }

        public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);
        public static implicit operator int(ObscuredInt obscured) => obscured.value;

        public static ObscuredInt operator ++(ObscuredInt a) => new ObscuredInt(a.value + 1);

        public bool Equals(ObscuredInt other) => value == other.value;
        public override bool Equals(object obj) => obj is ObscuredInt o ? Equals(o) : obj is int i && value == i;
        public override int GetHashCode() => value.GetHashCode();
        public int CompareTo(ObscuredInt other) => value.CompareTo(other.value);
        public override string ToString() => value.ToString();
    }
}
