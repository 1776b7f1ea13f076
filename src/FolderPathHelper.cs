/*
 * Remembers the last folder chosen for each user and menu pair in UserPath\LastPath.csv under the
 * current directory. SavePath loads the whole file through OpenCSVFile, replaces the matching rows
 * and rewrites it with SaveCSV. GetLastPath loads it and returns the first matching folder. The
 * file has no header row, and every line is read as user, menu, folder and time, in that order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;


/// <summary>
/// 读取上次文件路径
/// </summary>
public class FolderPathHelper
{
    public static string GetLastPath(string user, string menu)
    {
        string folderPath = Directory.GetCurrentDirectory() + "\\UserPath\\LastPath.csv";

		string folder = "";
		if (!File.Exists(folderPath))
        {
            return "";
        }

        try
        {
            DataTable dt = OpenCSVFile(folderPath);

			// Returns the folder of the first row where both user and menu match exactly, or an
			// empty string when none matches. Any exception while reading also leaves folder
			// empty.
			folder = dt.AsEnumerable().FirstOrDefault(row => row["user"].ToString() == user && row["menu"].ToString() == menu)?["folder"].ToString() ?? "";

		}
        catch (Exception)
        {

        }

		Console.WriteLine("folder === " + folder);
		return folder;
	}



    public static bool SavePath(string user, string menu, string folder)
    {
        string filePath = Directory.GetCurrentDirectory() + "\\UserPath\\LastPath.csv";
        DataTable dt = OpenCSVFile(filePath);

        if (dt.Rows.Count > 0)
        {
            // Removing every match before the add keeps at most one row per user and menu pair,
            // even if duplicates are already in the file.
            var existingRows = dt.AsEnumerable().Where(row => row["user"].ToString() == user && row["menu"].ToString() == menu).ToList();
            foreach (var row in existingRows)
            {
                dt.Rows.Remove(row);
            }
        }
        // Values go in column order: user, menu, folder, time. The time uses hh, a 12-hour hour
        // with no AM/PM marker.
        dt.Rows.Add(new object[] { user, menu, folder, DateTime.Now.ToString("yyyyMMdd hhmmss") });
        SaveCSV(dt, filePath);
        return true;
    }


    /// <summary>  
    /// 保存数据到csv文件  
    /// </summary>  
    /// <param name="dt">datatable格式数据</param>  
    /// <param name="fullPath">保存文件全路径</param>  
    public static void SaveCSV(DataTable dt, string fullPath)
    {
        FileInfo fi = new FileInfo(fullPath);
        if (!fi.Directory.Exists)
        {
            fi.Directory.Create();
        }

        using (FileStream fs = new FileStream(fullPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
        {
            using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.UTF8))
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    List<string> row = new List<string>();
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        string val = dt.Rows[i][j].ToString();
                        // Quotes are doubled before deciding whether to wrap. For example, ab"c is
                        // written as "ab""c" and a,b as "a,b"; OpenCSVFile reverses both steps.
                        val = val.Replace("\"", "\"\"");
                        if (val.Contains(',') || val.Contains('"') || val.Contains('\r') || val.Contains('\n'))
                        {
                            val = "\"" + val + "\"";
                        }
                        row.Add(val);
                    }
                    sw.WriteLine(string.Join(",", row));
                }
                sw.Close();
                fs.Close();
            }
        }
    }


    /// <summary>
    /// 打开CSV文件
    /// </summary>
    /// <param name="filepath"></param>
    /// <returns></returns>
    public static DataTable OpenCSVFile(string filepath)
    {

        DataTable dt = new DataTable();
        dt.Columns.Add("user");
        dt.Columns.Add("menu");
        dt.Columns.Add("folder");
		dt.Columns.Add("time");

		if (!File.Exists(filepath))
        {
            return dt;
        }
        try
        {
            using (StreamReader sr = new StreamReader(filepath, Encoding.Default))
            {
                string strLine;
                while ((strLine = sr.ReadLine()) != null)
                {
                    // Splits only on commas outside the quotes that SaveCSV puts around a value.
                    string[] aryLine = Regex.Split(strLine, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                    DataRow dr = dt.NewRow();
                    // Every line must yield at least four fields. A shorter line throws, and the
                    // catch below deletes the whole file and returns an empty table.
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        // A field starting with a quote loses its first and last characters and
                        // has doubled quotes collapsed. For example, "ab""c" becomes ab"c.
                        dr[i] = aryLine[i].StartsWith("\"") ? aryLine[i].Substring(1, aryLine[i].Length - 2).Replace("\"\"", "\"") : aryLine[i];
                    }
                    dt.Rows.Add(dr);
                }
                return dt;
            }
        }
        catch (Exception)
        {
            File.Delete(filepath);
            DataTable dtFile = new DataTable();
            dtFile.Columns.Add("user");
            dtFile.Columns.Add("menu");
            dtFile.Columns.Add("folder");
			dtFile.Columns.Add("time");
			return dtFile;
        }
    }
}
