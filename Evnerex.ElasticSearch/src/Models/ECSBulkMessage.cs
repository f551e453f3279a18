/*
 * Collects ECS messages and serializes them as an Elasticsearch bulk body: for each message, a
 * {"create":{}} action line followed by its JSON document line.
 */
using System.Collections.Generic;
using System.Text;

namespace Evnerex.ElasticSearch.Models
{
    public class ECSBulkMessage
    {
        List<ECSMessage> _messages;

        public ECSBulkMessage()
        {
            _messages = new List<ECSMessage>();
        }

        public void AddMessage(ECSMessage Message)
        {
            _messages.Add(Message);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            foreach(var msg in _messages)
            {
                // Data streams accept only the create operation. AppendLine ends every line with a
                // newline, including the last, as the bulk API requires. With no messages the body
                // is empty.
                sb.AppendLine("{\"create\":{}}");
                sb.AppendLine(msg.ToString());
            }

            return sb.ToString();
        }
    }
}
