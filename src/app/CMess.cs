/*
 * A message record whose equality treats two messages with the same id, timestamped less than a
 * minute apart, as the same message.
 */
using System;

namespace ObveZa.app
{
    public class CMess
    {
        public int id { get; set; }
        public DateTime dateTime { get; set; }
        public string messageTxt { get; set; }
        public override bool Equals(object obj)
        {
            CMess other = obj as CMess;
            if (other != null)
                if (other.id == this.id)//id相等，判断时间是否相差一分钟，如果是，认为相等
                    if (Math.Abs((other.dateTime - this.dateTime).TotalMinutes) < 1)//小于一分钟
                        return true;
            return false;
        }
        public override int GetHashCode()
        {
            // Equal messages can have different times, so the hash uses the id alone to keep them
            // in one bucket.
            return this.id.GetHashCode();
        }
    }
}
