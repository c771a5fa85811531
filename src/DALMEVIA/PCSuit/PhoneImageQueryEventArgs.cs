/*
 * Event argument types for phone image operations: a status code with text, extended by an image
 * list and thumbnail status for query results.
 */
namespace DALMEVIA.PCSuit
{
    using System;
    using System.Collections.Generic;
    using PCSuitLibary.DataStruct;
    using DALMEVIA.PCSuit.Network.ConnectionService.SD;

    class PhoneImageStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Holds a fixed status code until the sender assigns one.
        /// </summary>
        public FileTransferStatusCode statusCode = (FileTransferStatusCode) Convert.ToInt32("FFFFFF38", 16);
        public string statusString;
    }

    class PhoneImageQueryEventArgs : PhoneImageStatusEventArgs
    {
        public List<PhoneImage> imageList;
        public ImageThumbnailStatus thumbnailStatus = ImageThumbnailStatus.Invalid;
    }
}
