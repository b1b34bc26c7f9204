using Amazon.S3;
using Amazon.S3.Model;
using System.Security.Cryptography;
using TalriTor.API.DTOs;

namespace TalriTor.API.Services
{
    public class AwsS3Service
    {
        public async Task UploadFileAsync(string bucketName, string key, string filePath)
        {
            // Creates a new client for each upload, using the SDK's default credential and region
            // lookup.
            var s3Client = new AmazonS3Client();

            var request = new PutObjectRequest
            {
                BucketName = bucketName,   // e.g. "my-bucket-name"
                Key = key,                 // e.g. "profiles/photo.jpg"
                FilePath = filePath        // local file path on your machine
            };

            // Throws on S3 failure; no retry or catch here, so errors reach the caller.
            var response = await s3Client.PutObjectAsync(request);

            Console.WriteLine($"File uploaded successfully. ETag: {response.ETag}");
        }
    }
}
