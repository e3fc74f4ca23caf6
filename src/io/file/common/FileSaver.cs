/*
 * Writes text files as UTF-8 and binary files to disk. The text methods put the current directory
 * in front of the path; the binary methods use filePath as given. The dictionary overload writes
 * "key|value" lines separated by CRLF, which FileReader.ReadSettingFile reads back.
 * SaveToCompressedBinaryFile writes the Deflate and BinaryFormatter stream that
 * FileReader.LoadFromCompressedBinaryFile expects.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using System.Runtime.Serialization.Formatters.Binary;     //BinaryFormatterを使うのに必要
using System.IO.Compression;                //DeflateStreamを使うのに必要

namespace Scorerol.io.file.common {
    public class FileSaver {
        public static void Save(string path, string body) {
            path = Directory.GetCurrentDirectory() + path;
            // Passing false to the writer replaces any existing file.
            using (StreamWriter sw = new StreamWriter(path, false, System.Text.Encoding.GetEncoding("UTF-8"))) {
                sw.Write(body);
                sw.Close();
            }
        }

        public static void SaveAppend(string path, string body) {
            path = Directory.GetCurrentDirectory() + path;
            // Passing true to the writer adds to the end of the file, or creates it when it is
            // missing.
            using (StreamWriter sw = new StreamWriter(path, true, System.Text.Encoding.GetEncoding("UTF-8"))) {
                sw.Write(body);
                sw.Close();
            }
        }

        /// <summary>
        /// Round trip with ReadSettingFile works only for keys and values without "|" or CRLF. A
        /// pair with an empty value comes back as one field and is dropped.
        /// </summary>
        public static void Save(string path, Dictionary<string, string> body) {
            string writeBuffer = "";
            foreach (var item in body.Keys) {
                writeBuffer += item + "|" + body[item] + "\r\n";
            }
            path = Directory.GetCurrentDirectory() + path;
            using (StreamWriter sw = new StreamWriter(path, false, System.Text.Encoding.GetEncoding("UTF-8"))) {
                sw.Write(writeBuffer);
                sw.Close();
            }
        }

        public static void SaveToCompressedBinaryFile(DataSet ds, string filePath) {
              using (Stream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write)){
                 // leaveOpen is true, so the FileStream is closed by its own using block after the
                 // Deflate data has been flushed.
                 using (DeflateStream cmp = new DeflateStream(stream, CompressionMode.Compress, true)){
                     // Makes the DataSet serialize its tables in binary form rather than as XML.
                     ds.RemotingFormat = SerializationFormat.Binary;
                     var formatter = new BinaryFormatter();
                     formatter.Serialize(cmp, ds);
                }
            }
        }

        /// <summary>
        /// FileMode.Create overwrites any existing file.
        /// </summary>
        public static void SaveToBinaryFile(byte[] bs, string filePath) {
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write)) {
                fs.Write(bs, 0, bs.Length);
            }
        }
    }
}
