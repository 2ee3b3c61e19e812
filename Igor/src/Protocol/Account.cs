/*
 * Serializes an account as a two-bit presence field, then Source as a byte enum, then Id. Bit 0 is
 * always set, and a null Id throws during Write.
 */
using System;
using System.IO;
using Igor;

namespace Protocol {
	public class Account : IReadable, IWritable {
		public Account() {
		}

		public AccountSource Source { get; set; }

		public string Id { get; set; }

		public void Write(BinaryWriter w) {
			var fieldPresence = new BitField(new bool[] {
				true,
				Id != null
			});
			fieldPresence.Write(w);
			Igor.Write.ByteEnum<AccountSource>(w, Source);
			if (Id == null) {
				throw new ArgumentNullException("Id");
			}
			Igor.Write.String(w, Id);
		}

		public void Read(BinaryReader r) {
			var fieldPresence = new BitField(2);
			fieldPresence.Read(r);
			if (fieldPresence[0]) {
				this.Source = Igor.Read.ByteEnum<AccountSource>(r);
			}
			if (fieldPresence[1]) {
				this.Id = Igor.Read.String(r);
			} else {
				// A cleared Id bit resets Id to null, while a cleared Source bit leaves Source as
				// it was.
				Id = default(string);
			}
		}
	}
}
