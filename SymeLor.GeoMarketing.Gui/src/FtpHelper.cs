/*
 * Talks to a single FTP server through FtpWebRequest, building every request from the server
 * prefix, a slash and a caller-supplied relative path, with the stored user name and password.
 * Each method opens its own request, sets the same binary, passive and keep-alive options, runs
 * one FTP command and closes the response or streams before returning. The calls do not depend on
 * each other and share no state beyond the three strings set by the constructor. GetDirectories
 * turns a detailed listing into the names of the entries marked as directories.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Gui
{
        /// <summary>
        /// Wraps FTP upload, directory creation, directory removal and directory listing against
        /// one server with fixed credentials. CopyFile and Delete pass failures on to the caller;
        /// the other methods catch all exceptions.
        /// </summary>
        internal class FtpHelper
        {
            string _Server;
            string _UserName;
            string _Password;
            /// <summary>
            /// Chunk size in bytes for each read from the local file and each write to the upload
            /// stream.
            /// </summary>
            const int BUFFERSIZE = 2048;

      public FtpHelper(string server, string userName, string password)
      {
        _Server = server;
        _UserName = userName;
        _Password = password;
      }

      public void CopyFile(string remoteFile, string localFile)
      {
        try
        {
          // The URI is _Server, a slash and remoteFile, e.g. a server prefix P and remote file
          // maps/a.dat give P/maps/a.dat.
          FtpWebRequest request = (FtpWebRequest) WebRequest.Create(_Server + "/" + remoteFile);
          // Both credential strings are Unicode-normalized (form C) before use; a null user name
          // or password throws here.
          request.Credentials = new NetworkCredential(_UserName.Normalize(), _Password.Normalize());
          // Binary mode sends bytes unchanged, passive mode has the client open the data
          // connection, and keep-alive leaves the control connection open after the request.
          request.UseBinary = true;
          request.UsePassive = true;
          request.KeepAlive = true;
          request.Method = WebRequestMethods.Ftp.UploadFile;
          // Getting the request stream connects, logs in and issues the upload command; the bytes
          // written to it become the remote file's content.
          using (Stream remote = request.GetRequestStream())
          {
            string localFilePath = localFile;
            using (FileStream source = System.IO.File.OpenRead(localFilePath))
            {
              byte[] buffer = new byte[BUFFERSIZE];
              // The first chunk is read before the loop, and each pass writes what was read and
              // then reads the next; a return of 0 means end of file, so an empty local file
              // uploads zero bytes.
              int byteCount = source.Read(buffer, 0, BUFFERSIZE);
              try
              {
                while (byteCount != 0)
                {
                  remote.Write(buffer, 0, byteCount);
                  byteCount = source.Read(buffer, 0, BUFFERSIZE);
                }
              }
              catch (Exception exc)
              {
                // Write failures are printed to the console and rethrown unchanged, so the caller
                // still sees the original exception.
                Console.WriteLine(exc.ToString());
                throw;
              }

              source.Close();
              remote.Close();
              request = null;
            }
          }
        }
        catch
        {
          throw;
        }
      }

      public void CreateSubdirectory(string directory)
      {
        try
        {
          FtpWebRequest request = (FtpWebRequest) WebRequest.Create(_Server + "/" + directory);
          request.Credentials = new NetworkCredential(_UserName.Normalize(), _Password.Normalize());
          request.UseBinary = true;
          request.UsePassive = true;
          request.KeepAlive = true;
          request.Method = WebRequestMethods.Ftp.MakeDirectory;
          // GetResponse sends the command; any failure, including a directory that already exists,
          // is swallowed by the empty catch below.
          FtpWebResponse response = (FtpWebResponse) request.GetResponse();
          response.Close();
          request = null;
        }
        catch
        {
        }
      }

      public void Delete(string delete)
      {
        try
        {
          FtpWebRequest request = (FtpWebRequest) WebRequest.Create(_Server + "/" + delete);
          request.Credentials = new NetworkCredential(_UserName.Normalize(), _Password.Normalize());
          request.UseBinary = true;
          request.UsePassive = true;
          request.KeepAlive = true;
          // Sends RMD, which removes a directory, not a file; a failure from GetResponse
          // propagates to the caller.
          request.Method = WebRequestMethods.Ftp.RemoveDirectory;
          FtpWebResponse response = (FtpWebResponse) request.GetResponse();
          response.Close();
          request = null;
        }
        catch
        {
          throw;
        }
      }

      public string[] GetDirectories(string directory)
      {
        try
        {
          FtpWebRequest request = (FtpWebRequest) WebRequest.Create(_Server + "/" + directory);
          request.Credentials = new NetworkCredential(_UserName.Normalize(), _Password.Normalize());
          request.UseBinary = true;
          request.UsePassive = true;
          request.KeepAlive = true;
          // The detailed listing returns one text line per entry in a format the server chooses;
          // the parsing below relies on the first field starting with d for directories.
          request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
          FtpWebResponse response = (FtpWebResponse) request.GetResponse();

          // The value stays empty if the listing is empty, and the method then returns an empty
          // array.
          string dirlist = "";

          using (Stream remote = response.GetResponseStream())
          {
            using (StreamReader sr = new StreamReader(remote))
            {
              try
              {
                while (sr.Peek() != -1)
                {
                  // Each line is followed by a |, so a two-line listing becomes "a|b|".
                  dirlist += sr.ReadLine() + "|";
                }
              }
              catch
              {
                // Returns null on a read error; the finally block still closes the reader, stream
                // and response first.
                return null;
              }
              finally
              {
                sr.Close();
                remote.Close();
                response.Close();
                request = null;
              }
            }
          }

          try
          {
            // Splitting on | leaves a final empty entry after the last separator; it has one field
            // and fails the length test below.
            string[] dirs = dirlist.Split("|".ToCharArray());

            List<string> result = new List<string>();

            foreach (string entry in dirs)
            {
              string[] tmp = entry.Split(' ');
              // An entry is kept when it has more than one space-separated field and its first
              // field starts with d, as in a Unix-style permission string such as drwxr-xr-x; the
              // last field is taken as the name, e.g. "drwxr-xr-x 2 u g 4096 reports" gives
              // reports, while entries whose first field starts with - are skipped.
              if ((tmp.Length > 1) && (tmp[0].TrimStart().StartsWith("d")))
              {
                result.Add(tmp[tmp.Length - 1]);
              }
            }

            return result.ToArray();
          }
          catch
          {
          }
        }
        catch
        {
        }

        // Reached only after a caught exception, so null means failure while an empty array means
        // no directories.
        return null;
      }
    }
}
