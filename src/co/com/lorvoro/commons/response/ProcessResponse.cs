using System;
using System.Collections.Generic;

namespace co.com.lorvoro.commons.response
{
    /// <summary>
    /// Result of a process: whether it succeeded and the messages it produced. The message list is
    /// never null, so callers may add to a fresh response.
    /// </summary>
    [Serializable]
    public class ProcessResponse
    {
        private bool exito;
        private LinkedList<MessageResponse> messageResponse = new LinkedList<MessageResponse>();

        public bool isExito()
        {
            return exito;
        }

        public void setExito(bool exito)
        {
            this.exito = exito;
        }

        public LinkedList<MessageResponse> getMessageResponse()
        {
            return messageResponse;
        }

        public void setMessageResponse(LinkedList<MessageResponse> messageResponse)
        {
            this.messageResponse = messageResponse ?? new LinkedList<MessageResponse>();
        }

        public void addMessage(MessageResponse message)
        {
            messageResponse.AddLast(message);
        }
    }

    /// <summary>
    /// Result of a signature verification, with the clear content the verifier found.
    /// </summary>
    [Serializable]
    public class ProcessResponseVerify : ProcessResponse
    {
        private byte[] documentClear;

        public byte[] getDocumentClear()
        {
            return documentClear;
        }

        public void setDocumentClear(byte[] documentClear)
        {
            this.documentClear = documentClear;
        }
    }
}
