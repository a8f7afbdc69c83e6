/*
 * Keeps an integer average of the long values passed to Add, in one of two modes fixed by the
 * constructor. With a nonzero size, a ring buffer holds the most recent size values and Average
 * sums them. With size 0, only a running mean and a count are kept. Add and Average take no lock:
 * ring slots are claimed with compare-and-swap on the head and count, and the running mean is
 * published with Interlocked calls.
 */
using System.Threading;

namespace Dratavo.Comm.Protocol
{
    public class AverageCounter
    {
        public AverageCounter(int size = 0)
        {
            if (size != 0)
            {
                this.values = new long[size];
            }
            else
            {
                this.values = null;
            }
            // Reset zeroes the state of both modes; in ring mode the old array contents stay but
            // are ignored because the count is 0.
            this.Reset();
        }

        public void Reset()
        {
            this.total = (this.counter = 0);
            this.valueHead = (this.valueNum = 0);
        }

        public void Add(long value)
        {
            if (this.values != null)
            {
                // Up to three tries to win the compare-and-swap; if all three lose to other
                // callers, this value is not recorded.
                for (int i = 0; i < 3; i++)
                {
                    int head = this.valueHead;
                    int num = this.valueNum;
                    // The next slot follows the newest value. When the buffer is full (num equals
                    // Length) the slot wraps onto head itself: with Length 4, head 0 and num 4 the
                    // slot is 0, and head then moves to 1, so slot 0 becomes the newest.
                    int num2 = (head + num) % this.values.Length;
                    if (num < this.values.Length)
                    {
                        if (Interlocked.CompareExchange(ref this.valueNum, num + 1, num) == num)
                        {
                            this.values[num2] = value;
                            break;
                        }
                    }
                    else
                    {
                        int num3 = head;
                        if (++num3 >= this.values.Length)
                        {
                            num3 = 0;
                        }
                        if (Interlocked.CompareExchange(ref this.valueHead, num3, head) == head)
                        {
                            this.values[num2] = value;
                            break;
                        }
                    }
                }
                return;
            }
            long num4 = this.counter;
            long num5 = this.total;
            // Running mean with integer division, so each step truncates: a total of 10 over 2
            // values, plus 13, gives (20 + 13) / 3 = 11.
            num5 = (num5 * num4 + value) / (num4 + 1L);
            Interlocked.Exchange(ref this.total, num5);
            Interlocked.Increment(ref this.counter);
        }

        public long Average
        {
            get
            {
                long result = 0L;
                if (this.values != null)
                {
                    int num = this.valueHead;
                    int num2 = this.valueNum;
                    long num3 = 0L;
                    for (int i = 0; i < num2; i++)
                    {
                        num3 += this.values[num];
                        if (++num >= this.values.Length)
                        {
                            num = 0;
                        }
                    }
                    // An empty buffer averages to 0; otherwise, for example, values 5, 7 and 9
                    // give 21 / 3 = 7.
                    result = ((num2 > 0) ? (num3 / num2) : 0L);
                }
                else
                {
                    result = this.total;
                }
                return result;
            }
        }

        private const int MaxAverageCounterUpdateRetries = 3;
        private long total;
        private long counter;
        private long[] values;
        private int valueHead;
        private int valueNum;
    }
}
