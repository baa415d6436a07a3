using UnityEngine;

/// <summary>
/// Requests go through the latest badge, so each newly badged release is served.
/// </summary>
class CCD {
    // CCD URLs are the same for all buckets.  To use this project with your
    // own bucket, you need to substitute the bucket GUID below.
    public static string cds_url = @"https://assetstreaming-content.unity.cn/client_api/v1/buckets/YOUR_BUCKET_ID/release_by_badge/latest/entry_by_path/content";
}
