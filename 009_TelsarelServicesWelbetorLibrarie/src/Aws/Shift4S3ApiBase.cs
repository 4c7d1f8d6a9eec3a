/*
 * Uploads content to one Amazon S3 bucket through a client built once in the constructor from
 * static credentials (optionally with a session token) and a region system name. Both upload
 * methods make sure the target prefix ends in a slash, append a file name to form the object key,
 * send a single PutObject request, and log the start and end. The bucket, region and client fields
 * are set only by the constructors and read by the uploads, so an instance writes to the bucket it
 * was created with. Failures are logged and rethrown, so a method that returns gives true.
 */
using System;
using System.IO;
using System.Reflection;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Telsarel.Libraries.Logging;

namespace Telsarel.Services.Welbetor.Libraries.Aws
{
    public class Shift4S3ApiBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        private string _bucketName;
        private string _region;
        private IAmazonS3 _client;

        public Shift4S3ApiBase(string key, string secret, string bucket, string region)
        {
            // region must be non-null, because ToString is called on it here before the client is
            // built.
            Logger.Info("Starting client - key={0}, bucket={1}, region={2}", key, bucket, region.ToString());
            _client = new AmazonS3Client(key, secret, RegionEndpoint.GetBySystemName(region));
            _bucketName = bucket;
            _region = region;
        }
        
        /// <summary>
        /// Same as the first constructor, but it also passes a session token so temporary
        /// credentials can be used.
        /// </summary>
        public Shift4S3ApiBase(string key, string secret, string token, string bucket, string region)
        {
            Logger.Info("Starting client - key=" + key + ", bucket=" + bucket + ", region=" + region.ToString());
            _client = new AmazonS3Client(key, secret, token, RegionEndpoint.GetBySystemName(region));
            _bucketName = bucket;
            _region = region;
        }

        public bool PutData(byte[] data, string filename, string target)
        {
            Logger.Info("Begin: Parameters: filename=" + filename + ", target=" + target);
            
            bool success = false;

            // Example: target "reports" with filename "a.csv" gives key "reports/a.csv", and a
            // target already ending in "/" is left as is; an empty target becomes "/", giving
            // "/a.csv".
            if (!target.EndsWith("/"))
            {
                target += "/";
            }

            try
            {
                target = target + filename;
                var stream = new MemoryStream(data);
                var putRequest2 = new PutObjectRequest
                {
                    InputStream = stream,
                    BucketName = _bucketName,
                    Key = target
                };
                Logger.Info("Starting upload to AWS _bucketName=" + _bucketName + ", region=" + _region + ", Directory target=" + target);
                var response1 = _client.PutObject(putRequest2);
                Logger.Info("Upload complete.  Response - {0}", response1.ResponseMetadata);
                // success is set only after PutObject returns, so the finally log reports false
                // whenever an exception escapes.
                success = true;
            }
            catch (AmazonS3Exception ex)
            {
                Logger.Warn("Error uploading file to AmazonS3", ex);
                // A bare throw keeps the original AmazonS3Exception type and stack for the caller.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Warn("Error uploading file", ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", success);
            }

            return success;
        }

        public bool PutFile(string file, string target)
        {
            Logger.Info("Start - file=" + file + ", path=" + target);
            bool success = false;

            if (!File.Exists(file))
            {
                Logger.Warn("Cannot upload file: " + file + " could not be found");
                // A missing local file is reported as a plain Exception before any S3 call is
                // made.
                throw new Exception("File not found");
            }

            if (!target.EndsWith("/"))
            {
                target += "/";
            }

            try
            {
                var info = new FileInfo(file);
                // Only the file's name is used in the key, not its directory: a local path ending
                // in a.csv with target "in" gives key "in/a.csv".
                target = target + info.Name;
                var putRequest2 = new PutObjectRequest
                {
                    InputStream = info.OpenRead(),
                    BucketName = _bucketName,
                    Key = target
                };
                Logger.Info("Starting upload to AWS bucket={0}, region={1}, Directory={2}", _bucketName, _region, target);
                var response1 = _client.PutObject(putRequest2);
                Logger.Info("Upload complete.  Response - {0}", response1.ResponseMetadata);
                success = true;
            }
            catch (AmazonS3Exception ex)
            {
                Logger.Warn("Error uploading file to AmazonS3", ex);
                // Unlike PutData, an S3 error here reaches the caller as a plain Exception that
                // carries only the message, so the AmazonS3Exception type and details are not
                // passed on.
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Warn("Error uploading file", ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", success);
            }

            return success;
        }
    }

}
