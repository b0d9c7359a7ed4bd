/*
 * Identifies a GUI element by a pair of integers, Owner and Index. Two IDs are equal only when
 * both fields match, and ToString gives "Owner:Index".
 */
using System;

namespace thaums.GUI {
    struct ID {
        public int Owner;
        public int Index;

        public ID(int owner, int index) {
            this.Owner = owner;
            this.Index = index;
        }

        public static bool operator ==(ID left, ID right) {
            return left.Owner == right.Owner && left.Index == right.Index;
        }

        public static bool operator !=(ID left, ID right) {
            return left.Owner != right.Owner || left.Index != right.Index;
        }

        public override bool Equals(object that) {
            return this.Owner == ((ID)that).Owner && this.Index == ((ID)that).Index;
        }

        public override int GetHashCode() {
            // The XOR hash lets swapped pairs collide: 1:2 and 2:1 both hash to 3 but stay
            // unequal.
            return this.Owner ^ this.Index;
        }

        public override string ToString() {
            return String.Format("{0}:{1}", this.Owner, this.Index);
        }
    }
}
