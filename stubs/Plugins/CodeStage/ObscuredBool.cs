// Stand-in for CodeStage Anti-Cheat's ObscuredBool: holds the bool plainly; the crypto key is kept only as state.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredBool : IEquatable<ObscuredBool>
    {
        [SerializeField] private bool value;

        private ObscuredBool(bool value) { this.value = value; }

        public static implicit operator ObscuredBool(bool value) => new ObscuredBool(value);
        public static implicit operator bool(ObscuredBool obscured) => obscured.value;

        /// <summary>The value is held plainly, so there is no key to change; the value stays as it is.</summary>
        public void RandomizeCryptoKey() { }

        public bool Equals(ObscuredBool other) => value == other.value;
        public override bool Equals(object obj) => obj is ObscuredBool o ? Equals(o) : obj is bool b && value == b;
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString();
    }
}
