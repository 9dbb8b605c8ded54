/*
 * Wraps one outgoing value (an integer, a bool stored as 0 or 1, a string, or ready-made bytes)
 * and turns it into a byte array on first request. It keeps that array for later calls.
 */
using System;
using System.Text;
using UnityEngine;

public class SendDataItem {
    public enum Types { INT, STRING };
    Types type;

    int intValue;
    string stringValue;
    int intLength;
    /// <summary>
    /// Only the bool constructor sets this, and only when skipIfFalse is given and the value is
    /// false; the item still encodes as 0.
    /// </summary>
    public bool skip {
        get;
        private set;
    }

    byte[] byteCache;

    public SendDataItem (int val, int length = 1) {
        type = Types.INT;
        intValue = val;
        intLength = length;
    }
    public SendDataItem (string str) {
        type = Types.STRING;
        stringValue = str;
    }
    public SendDataItem (bool val, bool skipIfFalse = false) {
        type = Types.INT;
        intValue = val ? 1 : 0;
        intLength = 1;
        if (skipIfFalse && val == false) {
            skip = true;
        }
    }
    public SendDataItem (byte[] bytes) {
        byteCache = bytes;
    }

    /// <summary>
    /// Encodes once and caches the result. A null string counts as empty, and an encoding failure
    /// leaves an empty array rather than null.
    /// </summary>
    public byte[] ToBytes () {
        if (byteCache == null) {
            switch (type) {
                case Types.INT:
                byteCache = Util.IntToBytes (intValue, intLength);
                break;
                case Types.STRING:
                try {
                    byteCache = System.Text.Encoding.UTF8.GetBytes (stringValue ?? string.Empty);
                }
                catch (EncoderFallbackException) {
                    Console.WriteLine ("error converting string to bytes");
                }
                break;
            }
            if (byteCache == null) {
                byteCache = new byte[0];
            }
        }
        return byteCache;
    }

    public override string ToString () {
        return "<SendDataItem " + type.ToString () + " " + intValue + " " + stringValue + ">";
    }
}
