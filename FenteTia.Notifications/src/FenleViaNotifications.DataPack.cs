/*
 * A cursor-based reader over a notification byte array. The cursor starts at offset 1 to skip the
 * type byte, and each Read method returns the value at the cursor and moves it past the bytes
 * used. Numbers come from BitConverter, so they follow the machine's byte order. Strings and JSON
 * are read either after a 4-byte length prefix or up to the end of the array. The static
 * ReadDataAsJson builds a reader, sets its start and picks the prefixed or to-end JSON path.
 */
using System;
using System.Text;
using System.Text.Json;

namespace FenteTia.Notifications {

    /// <summary>
    /// ReadNotificationMethod casts a raw byte to this enum without a check, so any byte other than
    /// 1 to 3 gives an unnamed value.
    /// </summary>
    public enum NotificationMethod : int {
        Add = 1,

        Delete = 2,

        Change = 3,
    }

    public class NotificationData {
        private readonly byte[] data;
        private int position = 1; //The first byte is the notification type

        #region Constructors

        public NotificationData(byte[] data) {
            this.data = data;
        }

        #endregion

        public void SetPosition(int position) {
            this.position = position;
        }

        #region Primitives

        public byte ReadByte() {
            return data[position++];
        }
        public byte[] ReadBytes(int count) {
            var dataSpan = data.AsSpan();
            // Slice throws if count runs past the end of the array; the cursor only moves after a
            // successful read.
            var bytes = dataSpan.Slice(position, count).ToArray();
            position += count;
            return bytes;
        }

        public int ReadInt32() {
            var ret = BitConverter.ToInt32(data, position);
            position += 4;
            return ret;
        }

        public float ReadFloat() {
            var ret = BitConverter.ToSingle(data, position);
            position += 4;
            return ret;
        }

        public double ReadDouble() {
            var ret = BitConverter.ToDouble(data, position);
            position += 8;
            return ret;
        }

        public string ReadStringPrefixed(Encoding encoding = null) {
            var length = ReadInt32();
            encoding = encoding ?? Encoding.UTF8;
            // The length prefix has already moved the cursor by 4. For example, on a little-endian
            // machine the bytes 03 00 00 00 61 62 63 give "abc" and move the cursor by 7 in total.
            var ret = encoding.GetString(data, position, length);
            position += length;
            return ret;
        }

        public string ReadStringToEnd(Encoding encoding = null) {
            encoding = encoding ?? Encoding.UTF8;
            // length is all remaining bytes
            var length = data.Length - position;
            var ret = encoding.GetString(data, position, length);
            position += length;
            return ret;
        }

        public T ReadAsJsonPrefixed<T>() where T : class {
            try {
                var length = ReadInt32();
                var dataSpan = data.AsSpan();
                // Any failure, such as a bad length or invalid JSON, returns null, but by then
                // ReadInt32 has already moved the cursor past the 4-byte prefix.
                var ret = JsonSerializer.Deserialize<T>(dataSpan.Slice(position, length));
                position += length;
                return ret;
            }
            catch (Exception) {
                return null;
            }
        }

        public T ReadAsJson<T>() where T : class {
            try {
                var dataSpan = data.AsSpan();
                var ret = JsonSerializer.Deserialize<T>(dataSpan.Slice(position));
                // The JSON takes up the rest of the array, so the cursor moves to the end.
                position = data.Length;
                return ret;
            }
            catch (Exception) {
                return null;
            }
        }

        public NotificationMethod ReadNotificationMethod() {
            return (NotificationMethod)ReadByte();
        }

        public static T ReadDataAsJson<T>(byte[] data,bool skipFirstByte = true, bool prefixed = false) where T : class {
            var packer = new NotificationData(data);
            // With skipFirstByte false, the whole array, type byte included, is read as JSON.
            packer.SetPosition(skipFirstByte ? 1 : 0);
            if (prefixed)
                return packer.ReadAsJsonPrefixed<T>();
            return packer.ReadAsJson<T>();
        }

        #endregion
    }
}
