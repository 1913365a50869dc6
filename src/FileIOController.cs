/*
 * Static helpers that write and read UTF-8 text files directly under
 * Application.persistentDataPath. Saving replaces any existing file and creates no folders, so the
 * filename must not point into a missing subfolder. Loading reads the whole file and throws if it
 * does not exist. The component's instance members take no part in this.
 */
using UnityEngine;
using System.IO;
using System.Text;

public class FileIOController : MonoBehaviour {

    private string key = "YOUR_KEY_HERE";

	void Start () {
		
	}

	void Update () {
		
	}

    public static void SaveDataToPersistentDataPath(string filename, string datastring)
    {
        string filepath = GetPersistentDataPath();    //保存先を取得しておく
        byte[] data = Encoding.UTF8.GetBytes(datastring);   //UTF8形式でバイナリに変換しておく

        //ファイルパスを指定してファイルにバイナリを保存する
        File.WriteAllBytes(filepath + "/" + filename, data);
    }

    public static string LoadDataFromPersistentDataPath(string filename)
    {
        //バイナリ形式でのデータ読み込み
        byte[] data = File.ReadAllBytes(GetPersistentDataPath() + "/" + filename);
        return Encoding.UTF8.GetString(data);
    }

    public static string GetPersistentDataPath()
    {
        return Application.persistentDataPath;
    }
}
