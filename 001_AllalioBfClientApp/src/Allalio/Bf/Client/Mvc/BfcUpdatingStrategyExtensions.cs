/*
 * Wraps a view-updating strategy's Update so that a bulk step over id lists runs either as one
 * call or in portions with a progress message, each portion sent as its own command to the given
 * database. Both UpdateWithSplitIfNeed overloads resolve the connection from the application
 * kernel before the update starts, and decide inside the update callback which path to take. Fewer
 * ids than minNonPagingBlockSize means one call on the connection's top packet context; otherwise
 * the ids go to the messaging service together with blockSize. The single-list overload can also
 * refresh one view synchronously and then use UpdateAsync to refresh every other active view
 * asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject;
using Allalio;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Data;
using Allalio.Components;

namespace Allalio.Bf.Client.Mvc
{
    public static class BfcUpdatingStrategyExtensions
    {       
        /// <summary>
        /// Only firstIds is counted to choose the path. With the defaults, 9 first ids run as one
        /// doStep call, while 10 or more are handed to the messaging service with blockSize 5. Both
        /// sequences are enumerated again after counting, so they must yield the same items each
        /// time.
        /// </summary>
        public static void UpdateWithSplitIfNeed<T1, T2>(this IMvcViewUpdatingStrategy viewUpdatingStrategy,
            string waitMessage, IEnumerable<T1> firstIds, IEnumerable<T2> secondIds, 
            Guid databaseId, Action<IBfcPacketContext, T1[], T2[]> doStep, 
            int minNonPagingBlockSize = 10, int blockSize = 5)
        {
            IBfcConnection connection = AllalioAppKernel.Kernel.Get<IBfcConnection>();
            viewUpdatingStrategy.Update(() =>
                                            {
                                                  if (firstIds.Count() < minNonPagingBlockSize)
                                                  {
                                                      doStep(connection.TopPacketContext, firstIds.ToArray(), secondIds.ToArray()); ;
                return;
            }

            AllalioAppKernel.Kernel.Get<IMvcMessagingService>().ProcessDataByPortionWithProgress(waitMessage, firstIds, secondIds,
                                                    (_ids1, _ids2) => connection.WrapSendCommand(databaseId, (context) =>
                                                                    {
                                                                              doStep(context, _ids1, _ids2);
                                                    }), blockSize);
                                            });
        }

        public static void UpdateWithSplitIfNeed<T>(this IMvcViewUpdatingStrategy viewUpdatingStrategy, 
            string waitMessage, Guid databaseId, IEnumerable<T> ids, Action<IBfcPacketContext, T[]> doStep, 
            int minNonPagingBlockSize = 10, int blockSize = 5, IEnumerable<IMvcBaseView> views = null,
            IMvcBaseView syncUpdatingView = null)
        {
            IBfcConnection connection = AllalioAppKernel.Kernel.Get<IBfcConnection>();

            // in case of the updatingView is specified and it is not the end of the async flow,
            // the updating the view is should be performed by direct call of the viewUpdatingStrategy.DoRefreshView(..)
            // later after the major updating has been done.
            bool updateSyncView = syncUpdatingView != null;
            // With a sync view the update covers just that view; otherwise it covers the given
            // views, or all views of the active view space when views is null.
            IMvcBaseView[] updatingViews = updateSyncView ? new[] { syncUpdatingView } : (views ?? AllalioAppKernel.Kernel.Get<IMvcViewSpaceManager>().ActiveViewSpace.Views).ToArray();

            viewUpdatingStrategy.Update(updatingViews,() =>
            {
                if (ids.Count() < minNonPagingBlockSize) {
                    doStep(connection.TopPacketContext, ids.ToArray());
                    return;
                }

                AllalioAppKernel.Kernel.Get<IMvcMessagingService>().ProcessDataByPortionWithProgress(waitMessage, ids,
                      (_ids) =>
                          connection.WrapSendCommand(databaseId, (context) => doStep(context, _ids)), blockSize);
            });

            if (updateSyncView)
            {
                viewUpdatingStrategy.UpdateAsync(syncUpdatingView);
            };
        }

        /// <summary>
        /// Refreshes every active view except excludeView asynchronously, and skips Update
        /// altogether when no other view is left.
        /// </summary>
        public static void UpdateAsync(this IMvcViewUpdatingStrategy viewUpdatingStrategy, IMvcBaseView excludeView = null) {

            IMvcBaseView[] views = AllalioAppKernel.Kernel.Get<IMvcViewSpaceManager>().ActiveViewSpace.Views.Where(i => i != excludeView).ToArray();
            if (!views.Any()) {
                return;
            }

            viewUpdatingStrategy.Update(updatingViews: views, asyncUpdate: true);


        }
    }
}
