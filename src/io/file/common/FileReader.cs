/*
 * Reads application files: a settings text of "key|value" lines, one named sheet of an old-format
 * Excel workbook through the Jet OLE DB provider, a folder listing, and an object stored as
 * BinaryFormatter output compressed with Deflate. The methods are static and independent. The
 * settings, workbook and listing methods put Directory.GetCurrentDirectory() directly in front of
 * the given path, so callers pass a path that starts with a separator.
 * LoadFromCompressedBinaryFile uses its path unchanged and reads what
 * FileSaver.SaveToCompressedBinaryFile writes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data.OleDb;        //xlsファイル読み込みに必要
using System.Data;              //xlsファイル読み込みに必要
using System.Runtime.Serialization.Formatters.Binary;     //BinaryFormatterを使うのに必要
using System.IO.Compression;                //DeflateStreamを使うのに必要

namespace Scorerol.io.file.common {
    public class FileReader {
        public static Dictionary<string, string> ReadSettingFile(string path) {
            string srBuffer = "";
            // Plain string concatenation: a current directory of C:\app and a path of "\conf.txt"
            // give C:\app\conf.txt.
            path = Directory.GetCurrentDirectory() + path;
            using (StreamReader sr = new StreamReader(path, System.Text.Encoding.GetEncoding("UTF-8"))) {
                srBuffer = sr.ReadToEnd();
            }
            // Lines are split on "\r\n", and blank lines are dropped.
            string[] lines = srBuffer.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, string> retStr = new Dictionary<string, string>();
            for (int linesCnt = 0; linesCnt < lines.Length; linesCnt++) {
                // With RemoveEmptyEntries, both "a|b" and "a||b" give key a and value b, fields
                // after the second are ignored, and a line with fewer than two non-empty fields is
                // skipped.
                string[] fileKeyAndFile = lines[linesCnt].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                if (fileKeyAndFile.Length >= 2) {
                    // A key that appears twice makes Dictionary.Add throw ArgumentException.
                    retStr.Add(fileKeyAndFile[0], fileKeyAndFile[1]);
                }
            }
            return retStr;
        }

        /// <summary>
        /// Returns null when no sheet matches sheetName; otherwise returns only the listed columns
        /// of that sheet.
        /// </summary>
        public static DataTable ReadXlsFile(string path, string sheetName, params string[] columns) {
            DataTable dt = null;

            path = Directory.GetCurrentDirectory() + path;

            // Excel への接続
            OleDbConnectionStringBuilder connectionString = new OleDbConnectionStringBuilder();
            connectionString.Provider = "Microsoft.Jet.OLEDB.4.0";
            connectionString.DataSource = path;
            connectionString["Extended Properties"] = "Excel 8.0";
            OleDbConnection connection = new OleDbConnection(connectionString.ConnectionString);

            try {
                connection.Open();
                // テーブル一覧を取得
                System.Data.DataTable sheetDataTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

                // シート数分テーブルに内容を格納する
                foreach (System.Data.DataRow row in sheetDataTable.Rows) {
                    string sheetPath = row["TABLE_NAME"].ToString();
                    // Jet lists a sheet as "name$", quoted when the name has spaces. Only the
                    // requested sheet is read.
                    if (sheetPath.Trim('\'') != sheetName + "$") {
                        continue;
                    }
                    string columnList = "";
                    // Joins the columns with commas and ends with a space: {"A","B"} gives "A,B ",
                    // so the query becomes SELECT A,B FROM `Sheet1$`.
                    for (int i = 0; i < columns.Length; i++) {
                        columnList += columns[i];
                        if (i < columns.Length - 1) {
                            columnList += ",";
                        } else {
                            columnList += " ";
                        }
                    }
                    string query = "SELECT " + columnList + "FROM " + "`" + sheetPath + "`";
                    OleDbCommand command = connection.CreateCommand();
                    command.CommandText = query;
                    OleDbDataAdapter adapter = new OleDbDataAdapter(command);
                    DataSet dataSet = new DataSet();
                    adapter.Fill(dataSet);
                    DataTable sheet = dataSet.Tables[0];
                    // The DataTable filled for the matching sheet is the result.
                    dt = dataSet.Tables[0];
                }
            }catch(Exception e){
                throw e;
            }finally{
                // Runs on success and on failure, so the workbook connection is always closed.
                connection.Close();
            }
            return dt;
        }

        /// <summary>
        /// type is a search pattern such as "*.xls", and only the top folder is searched.
        /// </summary>
        public static string[] GetFileList(string path, string type) {
            path = Directory.GetCurrentDirectory() + path;
            string[] ret = Directory.GetFiles(path, type, SearchOption.TopDirectoryOnly);
            for (int i = 0; i < ret.Length; i++) {
                // Strips the folder prefix. With a folder of C:\app\data\, the entry
                // C:\app\data\a.xls becomes a.xls. If the path has no trailing separator, each
                // name keeps a leading "\".
                ret[i] = ret[i].Remove(0, path.Length);
            }
            return ret;
        }

        public static object LoadFromCompressedBinaryFile(string filePath) {
            using (Stream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
                using (DeflateStream cmp = new DeflateStream(stream, CompressionMode.Decompress)) {
                    var formatter = new BinaryFormatter();
                    return formatter.Deserialize(cmp);
                }
            }
        }
    }
}
