/*
 * Debug tool whose on-screen button uploads a bundled level file to a server and then downloads it
 * back. It posts the file as form data under a random name, pauses, and fetches the file by that
 * same name. After logging the content, it pauses again and prints what SaveManager.LoadLevel
 * returns for that name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelUploader : MonoBehaviour
{
    void StartUpload()
    {
        StartCoroutine(UploadLevel());
    }

    IEnumerator UploadLevel()
    {
        string getResourceText = System.Text.Encoding.UTF7.GetString((Resources.Load("Levels/Aventure/lvl1_2") as TextAsset).bytes);
        byte[] bytesToSend = System.Text.Encoding.UTF8.GetBytes(getResourceText);
        // Two 6-character slices of random file names give a 12-character name plus ".bytes", and
        // the download uses the same name.
        string fileName = System.IO.Path.GetRandomFileName().Substring(0, 6) + System.IO.Path.GetRandomFileName().Substring(0, 6) + ".bytes";
        WWWForm form = new WWWForm();
        print("form created ");
        form.AddField("file", "file");
        form.AddBinaryData("file", bytesToSend, fileName);
        print("binary data added ");

        string url = "http://mellarel.example/necropalace/submitpalace.php?player=" + "test";
        WWW w = new WWW(url, form);
        print("www created");
        yield return w;
        print("after yield w");
        if (w.error != null)
        {
            print("error");
            Debug.LogError(w.error);
        }
        else
        {
            print(w.text);
            // The download check runs only when the upload finished completely.
            if (w.uploadProgress == 1f && w.isDone)
            {
                // A fixed 5-second pause separates the upload from the download.
                yield return new WaitForSeconds(5f);

                string url2 = "http://mellarel.example/necropalace/Levels/" + fileName;
                WWW w2 = new WWW(url2);
                yield return w2;

                if (w2.error != null)
                {
                    print("error 2");
                    print(w2.error);
                }
                else
                {
                    // A null or empty body is reported as an empty level file.
                    if (w2.text != null && w2.text != string.Empty)
                    {
                        print("Level File " + fileName + " content is: \n" + w2.text);
                        print("Finished Uploading Level " + fileName);
                        yield return new WaitForSeconds(10f);
                        // LoadLevel gets the random file name and the player's save id, and its
                        // result is printed.
                        print("Loaded File : \n" + SaveManager.LoadLevel(fileName, NetworkManager.PlayerSaveId));
                    }
                    else
                    {
                        print("Level File " + fileName + " is Empty");
                    }
                }
            }
        }
    }

    void OnGUI()
    {
        // Each click starts another upload coroutine, so several can run at once.
        if (GUILayout.Button("Click me!"))
        {
            StartUpload();
        }
    }
}
