/*
 * Orders subscriber items: all-call entries first, then groups before individuals, then named
 * before unnamed. Named entries compare by name and unnamed ones by id, so two unnamed users with
 * ids 7 and 12 sort 7 first.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TurboVUiForms
{
    public class SubscriberItemComparer : IComparer<SubscriberItemModel>
    {
        public int Compare(SubscriberItemModel xs, SubscriberItemModel ys)
        {
            TurboVUi.User x = xs.User;
            TurboVUi.User y = ys.User;

            if (x.IsAllCall() && !y.IsAllCall())
            {
                return -1;
            }
            if (!x.IsAllCall() && y.IsAllCall())
            {
                return 1;
            }
            if (x.IsAllCall() && y.IsAllCall())
            {
                return 0;
            }

            // Reached only when neither side is an all-call; two groups or two individuals fall
            // through to the name rules.
            if (x.isGroup && !y.isGroup)
            {
                return -1;
            }
            if (y.isGroup && !x.isGroup)
            {
                return 1;
            }

            bool xHasName = !string.IsNullOrEmpty(x.name);
            bool yHasName = !string.IsNullOrEmpty(y.name);

            if (xHasName && !yHasName)
            {
                return -1;
            }
            if (!xHasName && yHasName)
            {
                return 1;
            }
            if (xHasName && yHasName)
            {
                // string.CompareTo uses the current culture's ordering.
                return x.name.CompareTo(y.name);
            }

            return x.id.CompareTo(y.id);
        }

    }
}
