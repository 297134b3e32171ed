/*
 * Collects named string fields, then sends them as a form POST with UnityWebRequest and hands the
 * download handler and response code to a callback. Fields stay in place between runs until
 * ClearFields is called. PerformRequest is an iterator meant to be run as a Unity coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace TALLELIX.Api.ImagePhpManagment
{
    public abstract class PostRequest
    {
        #region private fields

        private string _uri;

        /// <summary>
        /// Field names must be unique, because Dictionary.Add throws on a duplicate key.
        /// </summary>
        private readonly Dictionary<string, string> _postField = new();

        private Action<DownloadHandler, long> _onResponse;

        #endregion

        #region ctor >>>>>

        protected PostRequest(string uri)
        {
            _uri = uri;
        }

        #endregion

        #region public methods >>>>>

        public PostRequest SetUri(string uri)
        {
            _uri = uri;

            return this;
        }

        protected PostRequest ClearFields()
        {
            _postField.Clear();

            return this;
        }

        public PostRequest AddField<T>(string fieldName, T field)
        {
            // ToString throws if field is a null reference.
            _postField.Add(fieldName, field.ToString());

            return this;
        }

        public IEnumerator PerformRequest(Action<DownloadHandler, long> onResponse)
        {
            _onResponse = onResponse;

            // Unity runs the nested enumerator to completion before this coroutine finishes.
            yield return PostRequestRoutine(_uri);
        }

        #endregion

        #region private methods >>>>>>

        private IEnumerator PostRequestRoutine(string uri)
        {
            var formData = new WWWForm();
            foreach (var field in _postField)
            {
                formData.AddField(field.Key, field.Value);
            }

            // The request is disposed when the routine ends, so the callback must read the handler
            // before it returns.
            using var www = UnityWebRequest.Post(uri, formData);

            yield return www.SendWebRequest();

            // Runs whatever the result, so the caller has to check the response code.
            _onResponse?.Invoke(www.downloadHandler, www.responseCode);
        }

        #endregion
    }
}
