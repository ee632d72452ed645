/*
 * Downloads one URL to a local file, spreading the copy over repeated calls. The constructor runs
 * DownloadFile, which reads the size and Last-Modified date, deletes any old copy and opens the
 * output file and response stream. The caller then calls Update repeatedly, with each call copying
 * roughly a megabyte and updating CUtilities.downloadPercentage, until m_complete becomes true.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using UnityEngine;

#pragma warning disable 168
#pragma warning disable 219
public class FileDownloader {
	private FileStream fs;
	private Stream ns;
	private HttpWebRequest request;
	private long totalFileLength;
	private long totalRead = 0;
	private DateTime startTime;
	/// <summary>
	/// Set both on finish and on any error, so on its own it does not say whether the download
	/// succeeded.
	/// </summary>
	internal bool m_complete = false;
	internal DateTime m_filedate;
	private string m_strURL;
	private string m_strFilename;

   internal FileDownloader(string strUrl, string strFileName, DateTime filedate) {
       startTime = DateTime.Now;
       m_strFilename = strFileName;
       m_strURL = strUrl;
	   m_filedate = filedate;
       DownloadFile();
   }
	
	internal  string getProgressStr() {
       // Integer division truncates to whole mebibytes before formatting, so 5,500,000 of
       // 10,485,760 bytes reads "5/10 mb".
       return (totalRead/1024/1024).ToString("F0")+"/"+(totalFileLength/1024/1024).ToString("F0")+" mb";
   }

   internal  void DownloadFile() {
       Debug.Log("saving to " +m_strFilename);
       try {
           Debug.Log("downloading from " + m_strURL);
           request = (HttpWebRequest)WebRequest.Create(m_strURL);
           totalFileLength = request.GetResponse().ContentLength;
           Debug.Log("filesize="+totalFileLength);
                long from; 
           WebHeaderCollection headers = request.GetResponse().Headers;
           string datestr = headers.Get("Last-Modified");
           Debug.Log("mod date="+ datestr);
           // Throws when Last-Modified is absent or unparsable; the catch then marks the download
           // complete with fs and ns null and no file written.
           DateTime date = DateTime.Parse(datestr);
                if(File.Exists(m_strFilename)) {
                    File.Delete(m_strFilename);
                }
                else {
                    Debug.Log("file doesn't exist");
                }
           // Replaces the date passed to the constructor with the server's Last-Modified value.
           m_filedate = date;
                // Any existing file was deleted just above, so this normally takes the else
                // branch, which leaves from at 0 and adds no Range header.
                if(File.Exists(m_strFilename)) {
                    fs = File.OpenWrite(m_strFilename);

                    from = fs.Length;
                        
                    if(from<totalFileLength) {
                        totalRead =from;
                        fs.Seek(from, SeekOrigin.Current);
                    } else {
                        m_complete=true;
                        fs.Close();
                        return;

                    }

                } else {
                    Debug.Log("File directory created @ " + m_strFilename.Substring(0,m_strFilename.LastIndexOf("/")));
                    
                    // The path must contain a '/', and the directory is everything before the last
                    // one, so "cache/data.bin" creates "cache". A path without '/' makes Substring
                    // throw into the catch below.
                    Directory.CreateDirectory(m_strFilename.Substring(0, m_strFilename.LastIndexOf("/")));
                    fs = new FileStream(m_strFilename, FileMode.Create);
                    
                   

                    from = 0L;
                }

                if (from > 0)
                    request.AddRange((int)from);


                ns = request.GetResponse().GetResponseStream();
            }
        catch(Exception e) {
            // Only deletes the file if it was opened here, so an error before opening deletes
            // nothing in this handler.
            if (fs!=null) {
                fs.Close();
                fs=null;
                File.Delete(m_strFilename);
            }
            m_complete = true;
            
            Debug.Log("Error occured during downloading" + e.Message);
            System.Console.Write(e.StackTrace);
        }
   }
	
	
   internal  void Update() {

       if(!m_complete&&fs!=null) {
           try {
               // loops counts bytes read after the first chunk and caps each call at a little over
               // 1 MiB, so one call does not copy the whole file. Stream.Read still blocks while
               // waiting for data.
               int loops=0;
               byte[] buffer = new byte[16384];
               int chunkcount=0;
               chunkcount=ns.Read(buffer, 0, 16384);
               while (chunkcount>0&&loops<=1024*1024)
                       {
                           fs.Write(buffer, 0, chunkcount);
                           chunkcount=ns.Read(buffer, 0, 16384);
                           loops+=chunkcount;
                           totalRead+=chunkcount;
                       }

                    
               // A zero-length read means the response stream has ended.
               if (chunkcount==0) {
                   fs.Close();
                   ns.Close();
                   fs=null;
				   ns=null;
                   m_complete = true;
                   Debug.Log("Download complete "+((double)(DateTime.Now-startTime).TotalSeconds));
               }  else {
                   // The loop stopped on the byte cap with one chunk read but not yet written, so
                   // that chunk is written here before progress is reported.
                   fs.Write(buffer, 0, chunkcount);

				// The percentage is truncated, so 2,621,440 of 10,485,760 bytes gives 0.25 and
				// therefore 25.
				double f = (float)totalRead / (float)totalFileLength;
                CUtilities.downloadPercentage = (int)(f * 100);
				Debug.Log("progress " + totalRead + "/"+totalFileLength+" ( Percent : "+CUtilities.downloadPercentage.ToString()+"%)" );
			   
		      } 
           } catch(Exception e) {
			   Debug.Log("Exception in download "+e);
               // ns is left open on failure; the partial file is removed and marking complete
               // stops further reads from the broken stream.
               fs.Close();
               fs=null;
               File.Delete(m_strFilename);
               m_complete = true;
           }

       }

   }
}
