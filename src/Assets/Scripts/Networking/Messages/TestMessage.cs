using System;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Alsatix.Networking.Messages {
    public class TestMessage : Message {
        public static readonly short MessageId = 9999;

        public string TestString;
        public Vector2 TestVector2D;
        public Vector3 TestVector3D;
        public float TestFloat;
        public int TestInt;
        public byte TestByte;
        public byte[] TestByteArray;
        
        public override void Clone(Message toClone) {
            TestMessage other = (TestMessage)toClone;
            
            TestString = other.TestString;
            TestVector2D = other.TestVector2D;
            TestVector3D = other.TestVector3D;
            TestFloat = other.TestFloat;
            TestInt = other.TestInt;
            TestByte = other.TestByte;
            Array.Resize(ref TestByteArray, other.TestByteArray.Length);
            Array.Copy(other.TestByteArray, TestByteArray, other.TestByteArray.Length);
        }

        public void SetTestData() {
            TestString = "test msg";
            TestFloat = 3.14f;
            TestInt = 12345;
            TestByte = 210;
            TestByteArray = new byte[] {4, 3, 2, 1, 0};
        }

        public override bool Serialize(BinaryWriter stream) {
            stream.Write(MessageId);
            stream.Write(TestString);
            stream.Write(TestFloat);
            stream.Write(TestInt);
            stream.Write(TestByte);
            WriteByteArray(stream, TestByteArray);
            return true;
        }

        public override bool Deserialize(BinaryReader stream) {
            TestString = stream.ReadString();
            TestFloat = stream.ReadSingle();
            TestInt = stream.ReadInt32();
            TestByte = stream.ReadByte();
            TestByteArray = ReadByteArray(stream);

            return true;
        }

        public override string ToString() {
            StringBuilder sb = new StringBuilder(GetType().Name + ":\n");
            FieldInfo[] fields = GetType().GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
            foreach (FieldInfo field in fields) {
                object fieldVal = field.GetValue(this);
                if (fieldVal is byte[]) {
                    fieldVal = BitConverter.ToString((byte[])fieldVal);
                }
                sb.AppendFormat("\t{0}[{1}] : {2}\n", field.Name, field.FieldType.Name, fieldVal);
            }
            return sb.ToString();
        }
    }
}
