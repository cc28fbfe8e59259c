/*
 * Keeps a queue of requested downloads and a background thread that repeatedly takes one entry
 * under a lock and starts an asynchronous WebClient download to its local path. Progress events
 * log the speed from each download's own stopwatch, started before it. The completion event
 * hashes the saved file with MD5 and deletes it when the hash differs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using UnityEngine;

public class DownFileInfo
{
	public string url;
	public string filePath;
	public string md5;
	public System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
}
public class ProgressInfo
{
}
public class WebDownloader
{


	public float progrsss;

	/// <summary>
	/// Both the caller's thread and the worker use this queue, and every access locks on the queue
	/// object itself.
	/// </summary>
	private Queue<DownFileInfo> _downQueue = new Queue<DownFileInfo>();
	private Dictionary<string,string> _downloading= new Dictionary<string,string>();
	private System.Threading.Thread thread ;
	public void StartDwonload()
	{
		thread = new System.Threading.Thread(()=>
	        {  
	     		while(true)
	     		{
					_Download();
				}
	        });
		thread.IsBackground = true;
		thread.Start();
	}
	private void _Download()
	{
		lock(_downQueue)
		{
			if (_downQueue.Count > 0)
			{
				DownFileInfo fileInfo;
				fileInfo =  _downQueue.Dequeue();
				
				try
				{
					using (WebClient client= new WebClient())
					{
							fileInfo.sw.Start();
						client.DownloadProgressChanged += ProgressChanged;
						client.DownloadFileCompleted += DownloadCompleted;
						// The DownFileInfo goes in as user state so DownloadCompleted can get back
						// its path and checksum.
						client.DownloadFileAsync(new System.Uri(fileInfo.url), fileInfo.filePath, fileInfo);
					
					}
				}
				catch (Exception e)
				{
					
					Debug.LogError(e.Message);
				}
			}
		}
	}
	private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
	{
		System.Diagnostics.Stopwatch sw = ((DownFileInfo)e.UserState).sw;
		// Speed is bytes received / 1024 / elapsed seconds, so 512000 bytes after 2 seconds logs
		// "250.00 kb/s".
		string speed =string.Format("{0} kb/s", ( e.BytesReceived / 1024d / sw.Elapsed.TotalSeconds).ToString("0.00"));
		Debug.Log(speed);
		if(e.ProgressPercentage == 100  && e.BytesReceived ==  e.TotalBytesToReceive )
		 {  
            // Resetting stops this download's stopwatch once its last byte is in.
            sw.Reset();  
        }

	}
	private void DownloadCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
	{
		DownFileInfo fileInfo = e.UserState as DownFileInfo;
		// A cancelled or failed download, or one with no state, skips the check and leaves the
		// file in place.
		if (e.Cancelled || e.Error != null || fileInfo == null)
		{
			return;
		}
		try
		{
			if (!Md5Matches(fileInfo))
			{
				File.Delete(fileInfo.filePath);
				Debug.LogError(string.Format("md5 mismatch: {0}", fileInfo.url));
			}
		}
		catch (Exception ex)
		{
			Debug.LogError(ex.Message);
		}
	}
	private static bool Md5Matches(DownFileInfo fileInfo)
	{
		// A missing checksum counts as a mismatch, so the caller deletes the file.
		if (string.IsNullOrEmpty(fileInfo.md5))
		{
			return false;
		}
		byte[] hash;
		using (MD5 md5 = MD5.Create())
		using (FileStream stream = File.OpenRead(fileInfo.filePath))
		{
			hash = md5.ComputeHash(stream);
		}
		// BitConverter gives dash-separated hex pairs, and removing the dashes leaves plain hex
		// for the case-insensitive compare.
		string actual = BitConverter.ToString(hash).Replace("-", "");
		return string.Equals(actual, fileInfo.md5.Trim(), StringComparison.OrdinalIgnoreCase);
	}
	public void AddDwonloadTask(string url, string filePath, string md5)
	
	{
		DownFileInfo fileInfo = new DownFileInfo();
		fileInfo.url = url;
		fileInfo.filePath = filePath;
		fileInfo.md5 = md5;
		lock(_downQueue)
		{
			_downQueue.Enqueue(fileInfo);
		}
		
	}
 
    public void CheckMd5()
    {
    }

 
}
