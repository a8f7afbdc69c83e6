/*
 * Builds a MappingInfoContainer by recording, for each source type, which chain of source members
 * each destination property reads from. The direct AddMap and the fluent For(...).AddMap(...)
 * paths both get or create the source type's MappingInfo through GetMapping. They then pass the
 * lambdas to AddMapInternal, which pulls member names out of the expression trees. Every call
 * shares one container, so Build returns the same object that any later AddMap call keeps
 * changing.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Dratavo.Connect.ManagementServer.DataStructures.Common
{
    public class MappingInfoContainerBuilder
    {
        private MappingInfoContainer container = new MappingInfoContainer();

        /// <summary>
        /// The mapping is filed under the source type only, so two destination types mapped from
        /// the same source share one MappingInfo.
        /// </summary>
        public void AddMap<TDstObj, TDstProperty, TSrcObj, TSrcProperty>(Expression<Func<TDstObj, TDstProperty>> dstPropertyExpr,
                        Expression<Func<TSrcObj, TSrcProperty>> srcPropertyExpr)
        {
            var info = GetMapping<TSrcObj>();
            AddMapInternal(info, dstPropertyExpr, srcPropertyExpr);
        }

        /// <summary>
        /// Obsolete: Please user method without dummyDst and dummySrc
        /// </summary>
        public void AddMap<TDstObj, TDstProperty, TSrcObj, TSrcProperty>(TDstObj dummyDst,
                                    TSrcObj dummySrc,
                                    Expression<Func<TDstObj, TDstProperty>> dstPropertyExpr,
                                    Expression<Func<TSrcObj, TSrcProperty>> srcPropertyExpr)
        {
            AddMap(dstPropertyExpr, srcPropertyExpr);
        }

        /// <summary>
        /// Holds one MappingInfo so that every chained AddMap writes into it; returning this is
        /// what allows chaining.
        /// </summary>
        private class FluentFor<TDstObj, TSrcObj> : IBuilderFor<TDstObj, TSrcObj>
        {
            MappingInfo info;

            public FluentFor(MappingInfo info)
            {
                this.info = info;
            }

            public IBuilderFor<TDstObj, TSrcObj> AddMap<TDstProperty, TSrcProperty>(Expression<Func<TDstObj, TDstProperty>> dstPropertyExpr,
                        Expression<Func<TSrcObj, TSrcProperty>> srcPropertyExpr)
            {
                AddMapInternal(info, dstPropertyExpr, srcPropertyExpr);
                return this;
            }
        }

        public interface IBuilderFor<TDstObj, TSrcObj>
        {
            IBuilderFor<TDstObj, TSrcObj> AddMap<TDstProperty, TSrcProperty>(Expression<Func<TDstObj, TDstProperty>> dstPropertyExpr,
                            Expression<Func<TSrcObj, TSrcProperty>> srcPropertyExpr);
        }

        /// <summary>
        /// The source type's entry is created right away, even if no AddMap follows.
        /// </summary>
        public IBuilderFor<TDstObj, TSrcObj> For<TDstObj, TSrcObj>()
        {
            var info = GetMapping<TSrcObj>();
            return new FluentFor<TDstObj, TSrcObj>(info);
        }

        /// <summary>
        /// Obsolete
        /// </summary>
        public IBuilderFor<TDstObj, TSrcObj> For<TDstObj, TSrcObj>(TDstObj dummyDst, TSrcObj dummySrc)
        {
            return For<TDstObj, TSrcObj>();
        }

        public MappingInfoContainer Build()
        {
            return container;
        }

        /// <summary>
        /// Returns the source type's MappingInfo, inserting an empty one on the first request.
        /// </summary>
        private MappingInfo GetMapping<TSrcObj>()
        {
            var toStype = typeof(TSrcObj);

            MappingInfo retVal;
            if (!container.MappingInfoBySourceType.TryGetValue(toStype, out retVal))
            {
                retVal = new MappingInfo();
                container.MappingInfoBySourceType.Add(toStype, retVal);
            }

            return retVal;
        }

        private static void AddMapInternal<TDstObj, TDstProperty, TSrcObj, TSrcProperty>(MappingInfo info,
                    Expression<Func<TDstObj, TDstProperty>> dstPropertyExpr,
                    Expression<Func<TSrcObj, TSrcProperty>> srcPropertyExpr)
        {
            // Only a plain member access works here: for a value-type property typed as object,
            // such as x => (object)x.Id, the body is a conversion, so the cast gives null and the
            // next line throws.
            var dstMemberExpr = dstPropertyExpr.Body as MemberExpression;
            var propertyName = dstMemberExpr.Member.Name;

            // For s => s.Device.Type.Name the loop pushes Name, Type, Device; Stack.ToArray lists
            // items in pop order, giving Device, Type, Name with the root first. A body that is
            // not a member access yields an empty path.
            var propertyPath = new Stack<string>();
            for (MemberExpression expr = srcPropertyExpr.Body as MemberExpression; expr != null; expr = expr.Expression as MemberExpression)
            {
                var currentProperty = expr.Member.Name;
                propertyPath.Push(currentProperty);
            }

            //This will overwrite any existing mapping. User can decide if this behavior should not change.
            info.DstToSrcMapping[propertyName.ToLower()] = new MappingPropertyInfo() { PropertyPath = propertyPath.ToArray() };
        }
    }
}
