/*
 * Copies a queue's id, account, name, waiting-time limit and size from a UCI QueueSetting once at
 * construction; nothing here refreshes them later.
 */
using de.cyteren.integration.uci.java.v30.types;

namespace CYTEREN.Domain.Models.Uci.IQueue
{
    public class UciQueueSetting
    {
        public int Id { get; set; }

        public int AccountId { get; set; }

        public string Name { get; set; }

        public int MaxWaitingTime { get; set; }

        public int MaxCallers { get; set; }

        internal UciQueueSetting(QueueSetting queueSetting)
        {
            Id = queueSetting.getId();
            AccountId = queueSetting.getAccountId();
            Name = queueSetting.getName();
            MaxWaitingTime = queueSetting.getMaxWaitingTime();
            // MaxCallers comes from the setting's size.
            MaxCallers = queueSetting.getSize();
        }
    }
}
