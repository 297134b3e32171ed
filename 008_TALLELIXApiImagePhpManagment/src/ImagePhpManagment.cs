/*
 * Builds POST requests for an image endpoint, using a URL and table name kept in static fields
 * that each new request reads when it is constructed. Each factory creates a request that already
 * carries the table name, adds one field of image data or identifiers, and returns it for the
 * caller to run through PerformRequest. Because the statics are read at construction, SetUrl and
 * SetSelectedTableName must be called before a factory to take effect.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace TALLELIX.Api.ImagePhpManagment
{
    public class ImagePhpManagment : PostRequest
    {
        #region private static properties <<<<<

        private static string _url = "www.google.com";

        private static string _selectedTableName = "";

        #endregion

        #region public static methods

        public static void SetUrl(string url)
        {
            _url = url;
        }

        public static void SetSelectedTableName(string tableName)
        {
            _selectedTableName = tableName;
        }

        #endregion

        #region private methods <<<<<

        /// <summary>
        /// The constructor is private, so requests come only from the factories. A second
        /// "tableName" field would throw, because AddField uses Dictionary.Add.
        /// </summary>
        private ImagePhpManagment() : base(_url)
        {
            AddField("tableName", _selectedTableName);
        }

        #endregion

        #region public methods >>>>>

        public static ImagePhpManagment SendImage(string imageBase64)
        {
            var request = new ImagePhpManagment();
            request.AddField("imageBase64", imageBase64);

            return request;
        }

        public static ImagePhpManagment SendBatchImages(params string[] base64Images)
        {
            var request = new ImagePhpManagment();

            // Wraps each string in quotes and joins them into a JSON-style array, so "a","b"
            // becomes ["a","b"], and no arguments give "[]".
            var concatBase64Images = "[" + string
                                           .Join(",", base64Images
                                               .Select(x => $"\"{x}\"")) +
                                       "]";

            request.AddField("imagesBase64", concatBase64Images);

            return request;
        }

        public static ImagePhpManagment FetchImages(params string[] imageIds)
        {
            var request = new ImagePhpManagment();

            // Identifiers are packed the same way as the batch images, so "1","2" is sent as
            // ["1","2"].
            var concatImageIds = "[" + string
                                     .Join(",", imageIds
                                         .Select(x => $"\"{x}\"")) +
                                 "]";

            request.AddField("imageIds", concatImageIds);

            return request;
        }

        #endregion
    }
}
