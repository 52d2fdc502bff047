using System;
using System.Collections.Generic;
using System.Reflection;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// A collection of evaluators that can perform optimizations and create complex evaluators requiring many
    /// arguments with an easy-to-use interface.  Generally, development involves creating a class or static class
    /// with methods that accept other evaluators and return more complex evaluators.  An instance of the EvaluatorGroup
    /// is passed as a parameter to the method so that common evaluators can be shared between complex evaluators.
    /// </summary>
    public class EvaluatorGroup
    {
        /// <summary>
        /// Gets or create the evaluator with the specified callback.
        /// </summary>
        /// <typeparam name="TEvaluator">The type of the evaluator</typeparam>
        /// <param name="callback">The callback.</param>
        /// <returns>The evaluator with the specified callback.</returns>
        public TEvaluator CreateEvaluator<TEvaluator>(
            Callback0<TEvaluator> callback) where TEvaluator : IEvaluator
        {
            // The key is the delegate target, the method and the parameter values. A static
            // callback has a null target, so it is keyed by method and parameters alone. Two
            // delegate instances over the same target and method share one entry.
            EvaluatorKey key = new EvaluatorKey(callback.Target, callback.Method);

            // On a hit, GetEvaluator also links the existing node under the node being built, so
            // OptimizeEvaluators sees the shared use.
            IEvaluator evaluator = GetEvaluator(key);

            if (evaluator == null)
            {
                // This must run before the callback. Nested CreateEvaluator calls made inside the
                // callback attach under the new node because they read m_currentNode.
                StartEvaluatorConstruction();
                try
                {
                    var result = callback.Invoke(this);
                    evaluator = result;
                    // The key is registered only after the callback returns, so it is unknown to
                    // GetEvaluator while the callback runs.
                    SetConstructedEvaluator(key, result);
                    return result;
                }
                finally
                {
                    // In a finally so m_currentNode is popped even when the callback or the null
                    // check throws. Otherwise later evaluators would be linked under a half-built
                    // node. The failed node stays in its parent's Children with no evaluator and
                    // no key, so the same key is built again on the next call.
                    EndEvaluatorConstruction();
                }
            }
            else
            {
                // A cache hit returns the original evaluator, never its caching wrapper. Callers
                // that need the wrapper go through UpdateReference.
                return (TEvaluator)evaluator;
            }
        }

        /// <summary>
        /// Looks up an existing node for the key and records that the node being built (or the
        /// root, if none is being built) uses it. Returns null when the key is unknown.
        /// </summary>
        private IEvaluator GetEvaluator(EvaluatorKey key)
        {
            EvaluatorNode node;
            if (m_keyToNode.TryGetValue(key, out node))
            {
                // Appended on every hit, even if this parent is already listed. Each duplicate
                // counts as a separate use in OptimizeEvaluators and gets its own reference update
                // in ActivateParameter.
                node.Parents.Add(m_currentNode);
                m_currentNode.Children.Add(node);
                // A hit does not run the callback again, so copying the flag here is the only way
                // a parameter dependence reaches the new user.
                if (node.DependsOnParameter)
                {
                    m_currentNode.DependsOnParameter = true;
                }
                return node.Evaluator;
            }

            return null;
        }

        /// <summary>
        /// Opens a child node under the current node and makes it current. Every call must be
        /// paired with EndEvaluatorConstruction.
        /// </summary>
        private void StartEvaluatorConstruction()
        {
            // Any new construction makes the previous optimization stale, so the next
            // UpdateReference or Parameterize reruns OptimizeEvaluators.
            m_updates = null;
            EvaluatorNode newNode = new EvaluatorNode();
            m_currentNode.Children.Add(newNode);
            newNode.Parents.Add(m_currentNode);
            m_currentNode = newNode;
        }

        private void SetConstructedEvaluator(EvaluatorKey key, IEvaluator evaluator)
        {
            // A null result would leave the key pointing at a node with no evaluator. It is
            // rejected before anything is registered, so the finally in the caller still pops the
            // node.
            if (evaluator == null)
            {
                throw new InvalidOperationException(CoreLocalization.NullEvaluatorCreated);
            }

            m_currentNode.Evaluator = evaluator;

            m_keyToNode[key] = m_currentNode;
            // If two keys produce the same evaluator instance, this map keeps only the later node.
            m_evaluatorToNode[evaluator] = m_currentNode;

            // A parameter evaluator marks its own node. EndEvaluatorConstruction then carries the
            // mark to every enclosing node.
            if (evaluator is IParameterEvaluator)
            {
                m_currentNode.DependsOnParameter = true;
            }
        }

        private void EndEvaluatorConstruction()
        {
            // Only the root has no parents. Reaching it here means End ran more times than Start,
            // and m_currentNode is left unchanged.
            if (m_currentNode.Parents.Count == 0)
            {
                throw new InvalidOperationException(CoreLocalization.EvaluatorGroupNoParentNode);
            }

            // Start linked exactly one parent. Until SetConstructedEvaluator runs just before this
            // step, the node's key and evaluator are not registered, so nothing else could have
            // added or removed a parent. The last entry is therefore the node this construction
            // started from.
            EvaluatorNode parentNode = m_currentNode.Parents[m_currentNode.Parents.Count - 1];

            // Parameter dependence moves up one level here. It continues toward the root as each
            // enclosing construction ends in turn.
            if (parentNode != null && m_currentNode.DependsOnParameter)
            {
                parentNode.DependsOnParameter = true;
            }

            m_currentNode = parentNode;
        }

        /// <summary>
        /// Gets or create the evaluator with the specified callback.
        /// </summary>
        /// <typeparam name="TEvaluator">The type of the evaluator</typeparam>
        /// <typeparam name="TParameter1">The type of the parameter1.</typeparam>
        /// <param name="callback">The callback.</param>
        /// <param name="parameter1">The parameter1.</param>
        /// <returns>The evaluator with the specified callback.</returns>
        public TEvaluator CreateEvaluator<TEvaluator, TParameter1>(Callback1<TEvaluator, TParameter1> callback
                    , TParameter1 parameter1) where TEvaluator : IEvaluator
        {
            // A value that is an evaluator is rejected because it would only become part of the
            // lookup key. This call would not link it into the node graph.
            if (parameter1 is IEvaluator)
            {
                throw new ArgumentTypeInvalidException(CoreLocalization.EvaluatorParametersMustNotBeEvaluators,
                                                       "parameter1");
            }

            // Parameter values take part in both equality and hashing. Calls with equal values
            // share one evaluator and one node.
            EvaluatorKey key = new EvaluatorKey(callback.Target, callback.Method, parameter1);

            IEvaluator evaluator = GetEvaluator(key);

            if (evaluator == null)
            {
                StartEvaluatorConstruction();
                try
                {
                    var result = callback.Invoke(this, parameter1);
                    SetConstructedEvaluator(key, result);
                    // The result returned here is the original evaluator. Its wrapper, if any,
                    // appears only after OptimizeEvaluators.
                    return result;
                }
                finally
                {
                    EndEvaluatorConstruction();
                }
            }
            else
            {
                return (TEvaluator)evaluator;
            }
        }

        /// <summary>
        /// Gets or create the evaluator with the specified callback.
        /// </summary>
        /// <typeparam name="TEvaluator">The type of the evaluator</typeparam>
        /// <typeparam name="TParameter1">The type of the parameter1.</typeparam>
        /// <typeparam name="TParameter2">The type of the parameter2.</typeparam>
        /// <param name="callback">The callback.</param>
        /// <param name="parameter1">The parameter1.</param>
        /// <param name="parameter2">The parameter2.</param>
        /// <returns>The evaluator with the specified callback.</returns>
        public TEvaluator CreateEvaluator<TEvaluator, TParameter1, TParameter2>(
                    Callback2<TEvaluator, TParameter1, TParameter2> callback, TParameter1 parameter1,
                    TParameter2 parameter2) where TEvaluator : IEvaluator
        {
            // The same rule as the one-parameter overload, checked for each argument so the error
            // names the offending one.
            if (parameter1 is IEvaluator)
            {
                throw new ArgumentTypeInvalidException(CoreLocalization.EvaluatorParametersMustNotBeEvaluators,
                                                       "parameter1");
            }

            if (parameter2 is IEvaluator)
            {
                throw new ArgumentTypeInvalidException(CoreLocalization.EvaluatorParametersMustNotBeEvaluators,
                                                       "parameter2");
            }

            EvaluatorKey key = new EvaluatorKey(callback.Target, callback.Method, parameter1, parameter2);

            IEvaluator evaluator = GetEvaluator(key);

            if (evaluator == null)
            {
                StartEvaluatorConstruction();
                try
                {
                    var result = callback.Invoke(this, parameter1, parameter2);
                    SetConstructedEvaluator(key, result);
                    return result;
                }
                finally
                {
                    EndEvaluatorConstruction();
                }
            }
            else
            {
                return (TEvaluator)evaluator;
            }
        }

        /// <summary>
        /// Gets or create the evaluator with the specified callback.
        /// </summary>
        /// <typeparam name="TEvaluator">The type of the evaluator</typeparam>
        /// <typeparam name="TParameter1">The type of the parameter1.</typeparam>
        /// <typeparam name="TParameter2">The type of the parameter2.</typeparam>
        /// <typeparam name="TParameter3">The type of the parameter3.</typeparam>
        /// <param name="callback">The callback.</param>
        /// <param name="parameter1">The parameter1.</param>
        /// <param name="parameter2">The parameter2.</param>
        /// <param name="parameter3">The parameter3.</param>
        /// <returns>The evaluator with the specified callback.</returns>
        public TEvaluator CreateEvaluator<TEvaluator, TParameter1, TParameter2, TParameter3>(
            Callback3<TEvaluator, TParameter1, TParameter2, TParameter3> callback,
            TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3) where TEvaluator : IEvaluator
        {
            // Each argument is checked separately before the key is built, so nothing is
            // constructed when one of them is an evaluator.
            if (parameter1 is IEvaluator)
            {
                throw new ArgumentTypeInvalidException(CoreLocalization.EvaluatorParametersMustNotBeEvaluators,
                                                       "parameter1");
            }

            if (parameter2 is IEvaluator)
            {
                throw new ArgumentTypeInvalidException(CoreLocalization.EvaluatorParametersMustNotBeEvaluators,
                                                       "parameter2");
            }

            if (parameter3 is IEvaluator)
            {
                throw new ArgumentTypeInvalidException(CoreLocalization.EvaluatorParametersMustNotBeEvaluators,
                                                       "parameter3");
            }

            EvaluatorKey key = new EvaluatorKey(callback.Target, callback.Method, parameter1, parameter2, parameter3);

            IEvaluator evaluator = GetEvaluator(key);

            if (evaluator == null)
            {
                StartEvaluatorConstruction();
                try
                {
                    var result = callback.Invoke(this, parameter1, parameter2, parameter3);
                    SetConstructedEvaluator(key, result);
                    return result;
                }
                finally
                {
                    EndEvaluatorConstruction();
                }
            }
            else
            {
                return (TEvaluator)evaluator;
            }
        }

        /// <summary>
        /// Gets or create the evaluator with the specified callback.
        /// </summary>
        /// <typeparam name="TEvaluator">The type of the evaluator</typeparam>
        /// <typeparam name="TParameter1">The type of the parameter1.</typeparam>
        /// <typeparam name="TParameter2">The type of the parameter2.</typeparam>
        /// <typeparam name="TParameter3">The type of the parameter3.</typeparam>
        /// <typeparam name="TParameter4">The type of the parameter4.</typeparam>
        /// <param name="callback">The callback.</param>
        /// <param name="parameter1">The parameter1.</param>
        /// <param name="parameter2">The parameter2.</param>
        /// <param name="parameter3">The parameter3.</param>
        /// <param name="parameter4">The parameter4.</param>
        /// <returns>The evaluator with the specified callback.</returns>
        public TEvaluator CreateEvaluator<TEvaluator, TParameter1, TParameter2, TParameter3, TParameter4>(
                Callback4<TEvaluator, TParameter1, TParameter2, TParameter3, TParameter4> callback,
                TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3, TParameter4 parameter4)
            where TEvaluator : IEvaluator
        {
            // Checks run before any lookup, so a rejected call changes neither the cache nor
            // m_currentNode.
            if (parameter1 is IEvaluator)
            {
                throw new ArgumentTypeInvalidException(CoreLocalization.EvaluatorParametersMustNotBeEvaluators,
                                                       "parameter1");
            }

            if (parameter2 is IEvaluator)
            {
                throw new ArgumentTypeInvalidException(CoreLocalization.EvaluatorParametersMustNotBeEvaluators,
                                                       "parameter2");
            }

            if (parameter3 is IEvaluator)
            {
                throw new ArgumentTypeInvalidException(CoreLocalization.EvaluatorParametersMustNotBeEvaluators,
                                                       "parameter3");
            }

            if (parameter4 is IEvaluator)
            {
                throw new ArgumentTypeInvalidException(CoreLocalization.EvaluatorParametersMustNotBeEvaluators,
                                                       "parameter4");
            }


            EvaluatorKey key = new EvaluatorKey(callback.Target, callback.Method, parameter1, parameter2, parameter3,
                                                parameter4);

            IEvaluator evaluator = GetEvaluator(key);

            if (evaluator == null)
            {
                StartEvaluatorConstruction();
                try
                {
                    var result = callback.Invoke(this, parameter1, parameter2, parameter3, parameter4);
                    SetConstructedEvaluator(key, result);
                    return result;
                }
                finally
                {
                    EndEvaluatorConstruction();
                }
            }
            else
            {
                return (TEvaluator)evaluator;
            }
        }

        /// <summary>
        /// Gets or create the evaluator with the specified callback.
        /// </summary>
        /// <typeparam name="TEvaluator">The type of the evaluator</typeparam>
        /// <typeparam name="TParameter1">The type of the parameter1.</typeparam>
        /// <typeparam name="TParameter2">The type of the parameter2.</typeparam>
        /// <typeparam name="TParameter3">The type of the parameter3.</typeparam>
        /// <typeparam name="TParameter4">The type of the parameter4.</typeparam>
        /// <typeparam name="TParameter5">The type of the parameter5.</typeparam>
        /// <param name="callback">The callback.</param>
        /// <param name="parameter1">The parameter1.</param>
        /// <param name="parameter2">The parameter2.</param>
        /// <param name="parameter3">The parameter3.</param>
        /// <param name="parameter4">The parameter4.</param>
        /// <param name="parameter5">The parameter5.</param>
        /// <returns>The evaluator with the specified callback.</returns>
        public TEvaluator CreateEvaluator
            <TEvaluator, TParameter1, TParameter2, TParameter3, TParameter4, TParameter5>(
            Callback5<TEvaluator, TParameter1, TParameter2, TParameter3, TParameter4, TParameter5> callback,
            TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3, TParameter4 parameter4,
            TParameter5 parameter5)
            where TEvaluator : IEvaluator
        {
            // The error names the first offending argument in order from parameter1.
            if (parameter1 is IEvaluator)
            {
                throw new ArgumentTypeInvalidException(CoreLocalization.EvaluatorParametersMustNotBeEvaluators,
                                                       "parameter1");
            }

            if (parameter2 is IEvaluator)
            {
                throw new ArgumentTypeInvalidException(CoreLocalization.EvaluatorParametersMustNotBeEvaluators,
                                                       "parameter2");
            }

            if (parameter3 is IEvaluator)
            {
                throw new ArgumentTypeInvalidException(CoreLocalization.EvaluatorParametersMustNotBeEvaluators,
                                                       "parameter3");
            }

            if (parameter4 is IEvaluator)
            {
                throw new ArgumentTypeInvalidException(CoreLocalization.EvaluatorParametersMustNotBeEvaluators,
                                                       "parameter4");
            }

            if (parameter5 is IEvaluator)
            {
                throw new ArgumentTypeInvalidException(CoreLocalization.EvaluatorParametersMustNotBeEvaluators,
                                                       "parameter5");
            }

            EvaluatorKey key = new EvaluatorKey(callback.Target, callback.Method, parameter1, parameter2, parameter3,
                                                parameter4, parameter5);

            IEvaluator evaluator = GetEvaluator(key);

            if (evaluator == null)
            {
                StartEvaluatorConstruction();
                try
                {
                    var result = callback.Invoke(this, parameter1, parameter2, parameter3, parameter4, parameter5);
                    SetConstructedEvaluator(key, result);
                    return result;
                }
                finally
                {
                    EndEvaluatorConstruction();
                }
            }
            else
            {
                return (TEvaluator)evaluator;
            }
        }

        /// <summary>
        /// Gets or create the result with the specified callback.
        /// </summary>
        /// <typeparam name="TResult">The type of the result</typeparam>
        /// <param name="callback">The callback.</param>
        /// <returns>The result with the specified callback.</returns>
        public TResult CallAndMemoize<TResult>(Callback0<TResult> callback)
        {
            // Unlike CreateEvaluator, a null callback is rejected up front instead of failing on
            // callback.Target.
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            // This uses the same key format as CreateEvaluator but a separate dictionary, so one
            // callback can be used both ways without the two colliding.
            EvaluatorKey key = new EvaluatorKey(callback.Target, callback.Method);

            object val;
            // TryGetValue tells a stored null apart from an absent entry, so null results are
            // cached too.
            if (m_memoizedResults.TryGetValue(key, out val))
            {
                return (TResult)val;
            }

            // No node is pushed for this call. Evaluators the callback creates are linked to
            // whatever node is current. On a later hit the callback is not run, so no links are
            // added for that caller.
            TResult result = callback.Invoke(this);
            // The check runs after the callback has finished. The result is discarded rather than
            // cached, so every later call runs the callback and throws again.
            if (result is IEvaluator)
            {
                throw new InvalidOperationException(CoreLocalization.CallAndMemoizeShouldNotBeUsedWithEvaluators);
            }

            // Entries are never removed and live as long as the group. If the callback throws,
            // nothing is stored and the next call retries it.
            m_memoizedResults[key] = result;
            return result;
        }

        /// <summary>
        /// Gets or create the result with the specified callback.
        /// </summary>
        /// <typeparam name="TResult">The type of the result</typeparam>
        /// <typeparam name="TParameter1">The type of the parameter1.</typeparam>
        /// <param name="callback">The callback.</param>
        /// <param name="parameter1">The parameter1.</param>
        /// <returns>The result with the specified callback.</returns>
        public TResult CallAndMemoize<TResult, TParameter1>(Callback1<TResult, TParameter1> callback,
                                                            TParameter1 parameter1)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            EvaluatorKey key = new EvaluatorKey(callback.Target, callback.Method, parameter1);

            object val;
            if (m_memoizedResults.TryGetValue(key, out val))
            {
                return (TResult) val;
            }

            // Same flow as the zero-parameter overload, keyed also by parameter1.
            TResult result = callback.Invoke(this, parameter1);
            if (result is IEvaluator)
            {
                throw new InvalidOperationException(CoreLocalization.CallAndMemoizeShouldNotBeUsedWithEvaluators);
            }

            m_memoizedResults[key] = result;
            return result;
        }

        /// <summary>
        /// Gets or create the result with the specified callback.
        /// </summary>
        /// <typeparam name="TResult">The type of the result</typeparam>
        /// <typeparam name="TParameter1">The type of the parameter1.</typeparam>
        /// <typeparam name="TParameter2">The type of the parameter2.</typeparam>
        /// <param name="callback">The callback.</param>
        /// <param name="parameter1">The parameter1.</param>
        /// <param name="parameter2">The parameter2.</param>
        /// <returns>The result with the specified callback.</returns>
        public TResult CallAndMemoize<TResult, TParameter1, TParameter2>(
                Callback2<TResult, TParameter1, TParameter2> callback, TParameter1 parameter1,
                TParameter2 parameter2)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            EvaluatorKey key = new EvaluatorKey(callback.Target, callback.Method, parameter1, parameter2);

            object val;
            if (m_memoizedResults.TryGetValue(key, out val))
            {
                return (TResult) val;
            }

            // The callback runs with m_currentNode unchanged, as in the other CallAndMemoize
            // overloads.
            TResult result = callback.Invoke(this, parameter1, parameter2);
            if (result is IEvaluator)
            {
                throw new InvalidOperationException(CoreLocalization.CallAndMemoizeShouldNotBeUsedWithEvaluators);
            }

            m_memoizedResults[key] = result;
            return result;
        }

        /// <summary>
        /// Gets or create the result with the specified callback.
        /// </summary>
        /// <typeparam name="TResult">The type of the result</typeparam>
        /// <typeparam name="TParameter1">The type of the parameter1.</typeparam>
        /// <typeparam name="TParameter2">The type of the parameter2.</typeparam>
        /// <typeparam name="TParameter3">The type of the parameter3.</typeparam>
        /// <param name="callback">The callback.</param>
        /// <param name="parameter1">The parameter1.</param>
        /// <param name="parameter2">The parameter2.</param>
        /// <param name="parameter3">The parameter3.</param>
        /// <returns>The result with the specified callback.</returns>
        public TResult CallAndMemoize<TResult, TParameter1, TParameter2, TParameter3>(
            Callback3<TResult, TParameter1, TParameter2, TParameter3> callback, TParameter1 parameter1,
            TParameter2 parameter2, TParameter3 parameter3)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            EvaluatorKey key = new EvaluatorKey(callback.Target, callback.Method, parameter1, parameter2, parameter3);

            object val;
            if (m_memoizedResults.TryGetValue(key, out val))
            {
                return (TResult) val;
            }

            // An exception from the callback propagates and leaves no entry for this key.
            TResult result = callback.Invoke(this, parameter1, parameter2, parameter3);
            if (result is IEvaluator)
            {
                throw new InvalidOperationException(CoreLocalization.CallAndMemoizeShouldNotBeUsedWithEvaluators);
            }

            m_memoizedResults[key] = result;
            return result;
        }

        /// <summary>
        /// Gets or create the result with the specified callback.
        /// </summary>
        /// <typeparam name="TResult">The type of the result</typeparam>
        /// <typeparam name="TParameter1">The type of the parameter1.</typeparam>
        /// <typeparam name="TParameter2">The type of the parameter2.</typeparam>
        /// <typeparam name="TParameter3">The type of the parameter3.</typeparam>
        /// <typeparam name="TParameter4">The type of the parameter4.</typeparam>
        /// <param name="callback">The callback.</param>
        /// <param name="parameter1">The parameter1.</param>
        /// <param name="parameter2">The parameter2.</param>
        /// <param name="parameter3">The parameter3.</param>
        /// <param name="parameter4">The parameter4.</param>
        /// <returns>The result with the specified callback.</returns>
        public TResult CallAndMemoize<TResult, TParameter1, TParameter2, TParameter3, TParameter4>(
                Callback4<TResult, TParameter1, TParameter2, TParameter3, TParameter4> callback,
                TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3, TParameter4 parameter4)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            EvaluatorKey key = new EvaluatorKey(callback.Target, callback.Method, parameter1, parameter2, parameter3,
                                                parameter4);

            object val;
            if (m_memoizedResults.TryGetValue(key, out val))
            {
                return (TResult) val;
            }

            // Only non-evaluator results are stored. An evaluator result throws after the callback
            // has already run.
            TResult result = callback.Invoke(this, parameter1, parameter2, parameter3, parameter4);
            if (result is IEvaluator)
            {
                throw new InvalidOperationException(CoreLocalization.CallAndMemoizeShouldNotBeUsedWithEvaluators);
            }

            m_memoizedResults[key] = result;
            return result;
        }

        /// <summary>
        /// Gets or create the result with the specified callback.
        /// </summary>
        /// <typeparam name="TResult">The type of the result</typeparam>
        /// <typeparam name="TParameter1">The type of the parameter1.</typeparam>
        /// <typeparam name="TParameter2">The type of the parameter2.</typeparam>
        /// <typeparam name="TParameter3">The type of the parameter3.</typeparam>
        /// <typeparam name="TParameter4">The type of the parameter4.</typeparam>
        /// <typeparam name="TParameter5">The type of the parameter5.</typeparam>
        /// <param name="callback">The callback.</param>
        /// <param name="parameter1">The parameter1.</param>
        /// <param name="parameter2">The parameter2.</param>
        /// <param name="parameter3">The parameter3.</param>
        /// <param name="parameter4">The parameter4.</param>
        /// <param name="parameter5">The parameter5.</param>
        /// <returns>The result with the specified callback.</returns>
        public TResult CallAndMemoize
            <TResult, TParameter1, TParameter2, TParameter3, TParameter4, TParameter5>(
                Callback5<TResult, TParameter1, TParameter2, TParameter3, TParameter4, TParameter5> callback,
                TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3, TParameter4 parameter4,
                TParameter5 parameter5)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            EvaluatorKey key = new EvaluatorKey(callback.Target, callback.Method, parameter1, parameter2, parameter3,
                                                parameter4, parameter5);

            object val;
            if (m_memoizedResults.TryGetValue(key, out val))
            {
                return (TResult) val;
            }

            // The callback runs at most once per distinct key, unless it throws or returns an
            // evaluator.
            TResult result = callback.Invoke(this, parameter1, parameter2, parameter3, parameter4, parameter5);
            if (result is IEvaluator)
            {
                throw new InvalidOperationException(CoreLocalization.CallAndMemoizeShouldNotBeUsedWithEvaluators);
            }

            m_memoizedResults[key] = result;
            return result;
        }

        /// <summary>
        /// Optimizes the evaluators if needed and returns the updated reference for the given evaluator.
        /// </summary>
        public T UpdateReference<T>(T evaluator) where T : class
        {
            // m_updates is null after any new construction, so the mapping is rebuilt before the
            // reference is looked up.
            if (m_updates == null)
            {
                OptimizeEvaluators();
            }

            return m_updates.UpdateReference(evaluator);
        }

        /// <summary>
        /// Fails for any evaluator that was not returned by a callback in this group. Wrappers made
        /// by OptimizeEvaluators are never added to m_evaluatorToNode, so passing one also fails.
        /// </summary>
        private void FindParametersAndCachingEvaluators(IEvaluator evaluatorToParameterize,
                                                        out List<IParameterEvaluator> parameters,
                                                        out List<ICachingEvaluator> cachingEvaluators)
        {
            parameters = new List<IParameterEvaluator>();
            cachingEvaluators = new List<ICachingEvaluator>();

            EvaluatorNode node;
            if (!m_evaluatorToNode.TryGetValue(evaluatorToParameterize, out node))
            {
                throw new ArgumentException(CoreLocalization.EvaluatorNotCreatedInGroup, "evaluatorToParameterize");
            }

            FindParametersAndCachingEvaluators(node, parameters, cachingEvaluators);
        }

        /// <summary>
        /// Forgets the dependency of the active evaluator on the given evaluators.
        /// </summary>
        public void ForgetDependency(IEvaluator evaluator)
        {
            EvaluatorNode node;
            if (m_evaluatorToNode.TryGetValue(evaluator, out node))
            {
                // List.Remove drops one occurrence. If the evaluator was fetched twice while
                // building the current node, one link remains and it still counts as used. An
                // evaluator unknown to the group is ignored, and a DependsOnParameter flag already
                // copied to the current node is not cleared.
                m_currentNode.Children.Remove(node);
                node.Parents.Remove(m_currentNode);
            }
        }

        /// <summary>
        /// Forces the given evaluator to be cached
        /// </summary>
        public void ForceEvaluatorToBeCached(IEvaluator evaluator)
        {
            EvaluatorNode node;
            if (!m_evaluatorToNode.TryGetValue(evaluator, out node))
            {
                throw new ArgumentException(CoreLocalization.EvaluatorNotFound, "evaluator");
            }
            // The added parent is a fresh node with no evaluator and no children.
            // ActivateParameter skips it through its null check. It hangs under the root so that
            // OptimizeEvaluators reaches it and counts it as a use.
            EvaluatorNode placeholder = new EvaluatorNode();
            node.Parents.Add(placeholder);
            m_rootNode.Children.Add(placeholder);
            m_updates = null;
        }

        /// <summary>
        /// Runs an optimization routine to determine which evaluators should be cached and which should
        /// not to reduce memory requirements and improve performance.
        /// </summary>
        public void OptimizeEvaluators()
        {
            // The pass runs only while m_updates is null. StartEvaluatorConstruction clears it, so
            // building any new evaluator makes the next UpdateReference or Parameterize redo the
            // whole pass with a fresh CopyContext.
            if (m_updates == null)
            {
                m_updates = new CopyContext();
                bool updateNeeded = false;

                // Used as a set. A node reachable through several paths is entered once, so it is
                // judged once per pass.
                Dictionary<EvaluatorNode, Object> nodes = new Dictionary<EvaluatorNode, Object>();

                // Only nodes reachable from the root through Children are considered. A node
                // detached by ForgetDependency that has no other path is neither counted nor
                // rewired.
                AddNodesToDictionary(nodes, m_rootNode);

                foreach (EvaluatorNode node in nodes.Keys)
                {
                    int usageCount = 0;
                    bool inParameterizedPath = false;
                    // Parents can hold the same node more than once, because GetEvaluator appends
                    // on every cache hit. For example, if a parent P fetches child C twice,
                    // C.Parents is [P, P], usageCount reaches 2 and C is wrapped even though only
                    // one evaluator uses it.
                    for (int i = 0; i < node.Parents.Count && usageCount < 2; i++)
                    {
                        EvaluatorNode parent = node.Parents[i];
                        // Only parents reachable from the root count. A parent that is not entered
                        // in nodes is ignored, even though it stays in the list.
                        if (nodes.ContainsKey(parent))
                        {
                            usageCount++;
                            if (parent.DependsOnParameter)
                            {
                                inParameterizedPath = true;
                            }
                        }
                    }

                    // A node is wrapped when two or more reachable parents use it, or when it does
                    // not depend on a parameter but one of its counted parents does. The second
                    // case wraps a sub-result that is the same for every parameter value whenever
                    // it feeds an evaluator that does depend on one. The counting loop stops at
                    // two, so inParameterizedPath reflects at most the first two counted parents.
                    // That never matters, because a count of two already wraps the node. Nodes
                    // whose callback threw have no Evaluator and are skipped.
                    if (node.Evaluator != null && (usageCount >= 2 || (!node.DependsOnParameter && inParameterizedPath)))
                    {
                        // The wrapper is created once per node and kept in the node. A later pass
                        // after more construction reuses the same caching instance instead of
                        // making a new one.
                        if (node.CachingEvaluator == null)
                        {
                            node.CachingEvaluator = node.Evaluator.GetCachingWrapper();
                        }

                        // GetCachingWrapper may return the evaluator itself. In that case there is
                        // nothing to redirect and no mapping is recorded for this node.
                        if (!ReferenceEquals(node.Evaluator, node.CachingEvaluator))
                        {
                            // node.Evaluator stays the unwrapped original. m_keyToNode,
                            // m_evaluatorToNode and cache hits in GetEvaluator keep returning it.
                            // Only references held inside other evaluators are redirected to the
                            // wrapper, through m_updates.
                            m_updates.AddObjectMapping(node.Evaluator, node.CachingEvaluator);
                            updateNeeded = true;
                        }
                    }
                }

                // References are rewritten only if at least one wrapper differs from its original.
                // Otherwise the pass records nothing and leaves every evaluator untouched.
                if (updateNeeded)
                {
                    foreach (EvaluatorNode node in nodes.Keys)
                    {
                        if (node.Evaluator != null)
                        {
                            // Every reachable evaluator gets the full mapping, not only the
                            // parents of wrapped nodes. Whichever evaluator holds a reference to a
                            // wrapped original is rewritten.
                            node.Evaluator.UpdateEvaluatorReferences(m_updates);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recurses through Children only. Parents and placeholder nodes that are no one's child
        /// are never entered. A shared subtree is recursed into once per path; the indexer just
        /// overwrites the existing entry.
        /// </summary>
        private void AddNodesToDictionary(Dictionary<EvaluatorNode, Object> nodes, EvaluatorNode node)
        {
            nodes[node] = null;
            foreach (EvaluatorNode childNode in node.Children)
            {
                AddNodesToDictionary(nodes, childNode);
            }
        }

        /// <summary>
        /// One node per constructed evaluator, plus the root. Parents may repeat the same node, and
        /// a node whose callback threw stays here with a null Evaluator.
        /// </summary>
        private class EvaluatorNode
        {
            public List<EvaluatorNode> Parents = new List<EvaluatorNode>();
            public List<EvaluatorNode> Children = new List<EvaluatorNode>();
            /// <summary>
            /// Set only by OptimizeEvaluators and kept across later passes.
            /// </summary>
            public IEvaluator CachingEvaluator;
            public IEvaluator Evaluator;
            /// <summary>
            /// True when this evaluator is a parameter evaluator or uses one directly or through
            /// nested evaluators.
            /// </summary>
            public bool DependsOnParameter;
        }

        /// <summary>
        /// Equality uses definitional comparison for targets and parameters and MethodInfo equality
        /// for the method. Its hash must agree with IsSameDefinition for dictionary lookups to
        /// work.
        /// </summary>
        private class EvaluatorKey : IEquatable<EvaluatorKey>
        {
            public object Target;
            public MethodInfo Method;
            public object[] Parameters;

            public EvaluatorKey(object target, MethodInfo method, params object[] parameters)
            {
                Target = target;
                Method = method;
                Parameters = parameters;
            }

            public bool Equals(EvaluatorKey other)
            {
                return (other != null)
                       && ObjectsAreEqual(Target, other.Target)
                       && Method.Equals(other.Method)
                       && ParametersAreEqual(Parameters, other.Parameters);
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as EvaluatorKey);
            }

            /// <summary>
            /// The method is not hashed. Keys that differ only by method share a hash code and are
            /// told apart by Equals.
            /// </summary>
            public override int GetHashCode()
            {
                return HashCode.Combine(DefinitionalObject.GetDefinitionHashCode(Target),
                                        ParametersGetHashCode(Parameters));
            }

            /// <summary>
            /// Only the first argument is consulted as an IEquatableDefinition. Equals always
            /// passes this key's value first, so a key's own target decides how it is compared.
            /// </summary>
            private static bool ObjectsAreEqual(object first, object second)
            {
                IEquatableDefinition definition = first as IEquatableDefinition;
                if (definition != null)
                {
                    return definition.IsSameDefinition(second);
                }
                return Equals(first, second);
            }

            private static bool ParametersAreEqual(object[] first, object[] second)
            {
                // The length check also keeps the loop within both arrays. Two zero-parameter keys
                // compare equal here.
                if (first.Length != second.Length)
                {
                    return false;
                }
                for (int i = 0; i < first.Length; i++)
                {
                    if (!ObjectsAreEqual(first[i], second[i]))
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Seeding with the length separates arrays of different size. Worked example:
            /// definition hashes h1 and h2 give Combine(Combine(2, h1), h2), and zero parameters
            /// give 0.
            /// </summary>
            private static int ParametersGetHashCode(object[] parameters)
            {
                int combined = parameters.Length;
                for (int i = 0; i < parameters.Length; i++)
                {
                    combined = HashCode.Combine(combined, DefinitionalObject.GetDefinitionHashCode(parameters[i]));
                }
                return combined;
            }
        }

        /// <summary>
        /// A delegate that points to a function that accepts one or more evaluators and returns a new composite evaluator.  Using an EvaluatorGroup
        /// as the first parameter, function callbacks can memoize evaluators to avoid recalculating common data.
        /// </summary>
        /// <typeparam name="TEvaluator">The type of evaluator this callback will produce.</typeparam>
        /// <param name="group">The evaluator group that holds the memoized data.</param>
        /// <returns>The evaluator that the callback method produces.</returns>
        public delegate TEvaluator Callback0<TEvaluator>(EvaluatorGroup group);

        /// <summary>
        /// A delegate that points to a function that accepts one or more evaluators and returns a new composite evaluator.  Using an EvaluatorGroup
        /// as the first parameter, function callbacks can memoize evaluators to avoid recalculating common data.
        /// </summary>
        /// <typeparam name="TEvaluator">The type of evaluator this callback will produce.</typeparam>
        /// <typeparam name="TParameter1">A parameter type used by the callback.</typeparam>
        /// <param name="group">The evaluator group that holds the memoized data.</param>
        /// <param name="parameter1">The first parameter.</param>
        /// <returns>The evaluator that the callback method produces.</returns>
        public delegate TEvaluator Callback1<TEvaluator, TParameter1>(EvaluatorGroup group, TParameter1 parameter1);

        /// <summary>
        /// A delegate that points to a function that accepts one or more evaluators and returns a new composite evaluator.  Using an EvaluatorGroup
        /// as the first parameter, function callbacks can memoize evaluators to avoid recalculating common data.
        /// </summary>
        /// <typeparam name="TEvaluator">The type of evaluator this callback will produce.</typeparam>
        /// <typeparam name="TParameter1">A parameter type used by the callback.</typeparam>
        /// <typeparam name="TParameter2">A parameter type used by the callback.</typeparam>
        /// <param name="group">The evaluator group that holds the memoized data.</param>
        /// <param name="parameter1">The first parameter.</param>
        /// <param name="parameter2">The second parameter.</param>
        /// <returns>The evaluator that the callback method produces.</returns>
        public delegate TEvaluator Callback2<TEvaluator, TParameter1, TParameter2>(EvaluatorGroup group,
                                                                                   TParameter1 parameter1,
                                                                                   TParameter2 parameter2);

        /// <summary>
        /// A delegate that points to a function that accepts one or more evaluators and returns a new composite evaluator.  Using an EvaluatorGroup
        /// as the first parameter, function callbacks can memoize evaluators to avoid recalculating common data.
        /// </summary>
        /// <typeparam name="TEvaluator">The type of evaluator this callback will produce.</typeparam>
        /// <typeparam name="TParameter1">A parameter type used by the callback.</typeparam>
        /// <typeparam name="TParameter2">A parameter type used by the callback.</typeparam>
        /// <typeparam name="TParameter3">A parameter type used by the callback.</typeparam>
        /// <param name="group">The evaluator group that holds the memoized data.</param>
        /// <param name="parameter1">The first parameter.</param>
        /// <param name="parameter2">The second parameter.</param>
        /// <param name="parameter3">The third parameter.</param>
        /// <returns>The evaluator that the callback method produces.</returns>
        public delegate TEvaluator Callback3<TEvaluator, TParameter1, TParameter2, TParameter3>(EvaluatorGroup group,
            TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3);

        /// <summary>
        /// A delegate that points to a function that accepts one or more evaluators and returns a new composite evaluator.  Using an EvaluatorGroup
        /// as the first parameter, function callbacks can memoize evaluators to avoid recalculating common data.
        /// </summary>
        /// <typeparam name="TEvaluator">The type of evaluator this callback will produce.</typeparam>
        /// <typeparam name="TParameter1">A parameter type used by the callback.</typeparam>
        /// <typeparam name="TParameter2">A parameter type used by the callback.</typeparam>
        /// <typeparam name="TParameter3">A parameter type used by the callback.</typeparam>
        /// <typeparam name="TParameter4">A parameter type used by the callback.</typeparam>
        /// <param name="group">The evaluator group that holds the memoized data.</param>
        /// <param name="parameter1">The first parameter.</param>
        /// <param name="parameter2">The second parameter.</param>
        /// <param name="parameter3">The third parameter.</param>
        /// <param name="parameter4">The fourth parameter.</param>
        /// <returns>The evaluator that the callback method produces.</returns>
        public delegate TEvaluator Callback4<TEvaluator, TParameter1, TParameter2, TParameter3, TParameter4>(
            EvaluatorGroup group, TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3,
            TParameter4 parameter4);

        /// <summary>
        /// A delegate that points to a function that accepts one or more evaluators and returns a new composite evaluator.  Using an EvaluatorGroup
        /// as the first parameter, function callbacks can memoize evaluators to avoid recalculating common data.
        /// </summary>
        /// <typeparam name="TEvaluator">The type of evaluator this callback will produce.</typeparam>
        /// <typeparam name="TParameter1">A parameter type used by the callback.</typeparam>
        /// <typeparam name="TParameter2">A parameter type used by the callback.</typeparam>
        /// <typeparam name="TParameter3">A parameter type used by the callback.</typeparam>
        /// <typeparam name="TParameter4">A parameter type used by the callback.</typeparam>
        /// <typeparam name="TParameter5">A parameter type used by the callback.</typeparam>
        /// <param name="group">The evaluator group that holds the memoized data.</param>
        /// <param name="parameter1">The first parameter.</param>
        /// <param name="parameter2">The second parameter.</param>
        /// <param name="parameter3">The third parameter.</param>
        /// <param name="parameter4">The fourth parameter.</param>
        /// <param name="parameter5">The fifth parameter.</param>
        /// <returns>The evaluator that the callback method produces.</returns>
        public delegate TEvaluator Callback5<TEvaluator, TParameter1, TParameter2, TParameter3, TParameter4,
            TParameter5>
            (EvaluatorGroup group, TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3,
             TParameter4 parameter4, TParameter5 parameter5);

        /// <summary>
        /// Every registered key maps to the node of the evaluator it produced.
        /// </summary>
        private Dictionary<EvaluatorKey, EvaluatorNode> m_keyToNode = new Dictionary<EvaluatorKey, EvaluatorNode>();
        /// <summary>
        /// Keys are the original evaluators returned by callbacks, never wrappers.
        /// </summary>
        private Dictionary<IEvaluator, EvaluatorNode> m_evaluatorToNode = new Dictionary<IEvaluator, EvaluatorNode>();
        /// <summary>
        /// This is the sentinel root. It has no evaluator and never gains parents.
        /// </summary>
        private EvaluatorNode m_rootNode = new EvaluatorNode();
        /// <summary>
        /// The node whose callback is currently running, or the root. There is one construction
        /// stack per group, so construction must not run on several threads at once.
        /// </summary>
        private EvaluatorNode m_currentNode;
        /// <summary>
        /// Null means no optimization has happened since the last construction began.
        /// </summary>
        private CopyContext m_updates;
        private Dictionary<EvaluatorKey, object> m_memoizedResults = new Dictionary<EvaluatorKey, object>();

        /// <summary>
        /// Creates a new instance of the EvaluatorGroup class.
        /// </summary>
        public EvaluatorGroup()
        {
            // Nothing is under construction yet, so top-level evaluators attach to the root.
            m_currentNode = m_rootNode;
        }

        #region Parameterize

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedEvaluator<TResult> Parameterize<TResult>(IEvaluator<TResult> evaluatorToParameterize)
        {
            return Parameterize(evaluatorToParameterize, ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedEvaluator1<TParameter1, TResult> Parameterize<TParameter1, TResult>(
            IEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1)
        {
            return Parameterize<TParameter1, TResult>(evaluatorToParameterize, parameter1,
                                                      ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedEvaluator2<TParameter1, TParameter2, TResult> Parameterize<TParameter1, TParameter2,
            TResult>(IEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
                     IEvaluatorParameter<TParameter2> parameter2)
        {
            return Parameterize<TParameter1, TParameter2, TResult>(evaluatorToParameterize, parameter1, parameter2,
                                                                   ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedEvaluator3<TParameter1, TParameter2, TParameter3, TResult> Parameterize<TParameter1,
            TParameter2, TParameter3, TResult>(
            IEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3)
        {
            return Parameterize<TParameter1, TParameter2, TParameter3, TResult>(evaluatorToParameterize, parameter1,
                                                                                parameter2, parameter3,
                                                                                ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedEvaluator4<TParameter1, TParameter2, TParameter3, TParameter4, TResult> Parameterize
            <TParameter1, TParameter2, TParameter3, TParameter4, TResult>(
            IEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3,
            IEvaluatorParameter<TParameter4> parameter4)
        {
            return Parameterize<TParameter1, TParameter2, TParameter3, TParameter4, TResult>(
                evaluatorToParameterize, parameter1, parameter2, parameter3, parameter4,
                ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data
        /// sources
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedEvaluator5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult>
            Parameterize<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult>(
            IEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3,
            IEvaluatorParameter<TParameter4> parameter4, IEvaluatorParameter<TParameter5> parameter5)
        {
            return Parameterize<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult>(
                evaluatorToParameterize, parameter1, parameter2, parameter3, parameter4, parameter5,
                ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedEvaluator<TResult> Parameterize<TResult>(IEvaluator<TResult> evaluatorToParameterize,
                                                                     ParameterAction parameterAction)
        {
            // Must run before the tree is walked. CachingEvaluator is set only by optimization,
            // and the walk collects it.
            OptimizeEvaluators();

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            // With no parameters supplied, every required parameter found in the tree counts as
            // missing.
            ValidateParameters(potentialParameters, parameterAction);

            return new ParameterizedEvaluator<TResult>(evaluatorToParameterize, cachingEvaluators);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameter1">A custom replacement for the special parameter class 1.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedEvaluator1<TParameter1, TResult> Parameterize<TParameter1, TResult>(
            IEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            ParameterAction parameterAction)
        {
            // Optimization first, so the walk below can collect wrappers and references already
            // point at them.
            OptimizeEvaluators();

            // GetEvaluator is given this group. Its result is matched by Equals against the
            // parameter evaluators found in the tree, so it must be the instance the tree was
            // built with.
            ParameterEvaluator<TParameter1> newParameter1 = parameter1.GetEvaluator(this);

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            // Validation comes before activation, so a failing check leaves every parent still
            // pointing at the old parameter evaluator.
            ValidateParameters(potentialParameters, parameterAction, newParameter1);

            // Returns null if the parameter evaluator was not created in this group. That can only
            // pass validation when surplus parameters are allowed.
            EvaluatableParameterEvaluator<TParameter1> evaluator1 = ActivateParameter(newParameter1);

            return new ParameterizedEvaluator1<TParameter1, TResult>(evaluatorToParameterize, evaluator1,
                                                                     cachingEvaluators);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameter1">A custom replacement for the special parameter class 1.</param>
        /// <param name="parameter2">A custom replacement for the special parameter class 2.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedEvaluator2<TParameter1, TParameter2, TResult> Parameterize<TParameter1, TParameter2,
            TResult>(IEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
                     IEvaluatorParameter<TParameter2> parameter2, ParameterAction parameterAction)
        {
            // This compares the IEvaluatorParameter objects by reference and runs before
            // optimizing, so a duplicate fails without side effects. Two distinct objects that
            // yield the same parameter evaluator pass this check.
            if (ReferenceEquals(parameter1, parameter2))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter2"));
            }

            // Runs only after the uniqueness check has passed.
            OptimizeEvaluators();

            ParameterEvaluator<TParameter1> newParameter1 = parameter1.GetEvaluator(this);
            ParameterEvaluator<TParameter2> newParameter2 = parameter2.GetEvaluator(this);

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            ValidateParameters(potentialParameters, parameterAction, newParameter1, newParameter2);

            // Each activation rewrites every evaluator in the group that referenced this
            // parameter, not only those under evaluatorToParameterize.
            EvaluatableParameterEvaluator<TParameter1> evaluator1 = ActivateParameter(newParameter1);
            EvaluatableParameterEvaluator<TParameter2> evaluator2 = ActivateParameter(newParameter2);

            return new ParameterizedEvaluator2<TParameter1, TParameter2, TResult>(
                evaluatorToParameterize, evaluator1, evaluator2, cachingEvaluators);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameter1">A custom replacement for the special parameter class 1.</param>
        /// <param name="parameter2">A custom replacement for the special parameter class 2.</param>
        /// <param name="parameter3">A custom replacement for the special parameter class 3.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedEvaluator3<TParameter1, TParameter2, TParameter3, TResult> Parameterize<TParameter1,
            TParameter2, TParameter3, TResult>(
            IEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3,
            ParameterAction parameterAction)
        {
            // Every pair is compared. Three arguments give three checks, and the first matching
            // pair is the one reported.
            if (ReferenceEquals(parameter1, parameter2))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter2"));
            }
            if (ReferenceEquals(parameter1, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter3"));
            }
            if (ReferenceEquals(parameter2, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter3"));
            }

            OptimizeEvaluators();

            ParameterEvaluator<TParameter1> newParameter1 = parameter1.GetEvaluator(this);
            ParameterEvaluator<TParameter2> newParameter2 = parameter2.GetEvaluator(this);
            ParameterEvaluator<TParameter3> newParameter3 = parameter3.GetEvaluator(this);

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            // Throws before any activation if a supplied parameter is not in the tree, if too many
            // are supplied, or if a required one is missing, unless parameterAction allows it.
            ValidateParameters(potentialParameters, parameterAction, newParameter1, newParameter2, newParameter3);

            EvaluatableParameterEvaluator<TParameter1> evaluator1 = ActivateParameter(newParameter1);
            EvaluatableParameterEvaluator<TParameter2> evaluator2 = ActivateParameter(newParameter2);
            EvaluatableParameterEvaluator<TParameter3> evaluator3 = ActivateParameter(newParameter3);

            return new ParameterizedEvaluator3<TParameter1, TParameter2, TParameter3, TResult>(
                evaluatorToParameterize, evaluator1, evaluator2, evaluator3, cachingEvaluators);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameter1">A custom replacement for the special parameter class 1.</param>
        /// <param name="parameter2">A custom replacement for the special parameter class 2.</param>
        /// <param name="parameter3">A custom replacement for the special parameter class 3.</param>
        /// <param name="parameter4">A custom replacement for the special parameter class 4.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedEvaluator4<TParameter1, TParameter2, TParameter3, TParameter4, TResult> Parameterize
            <TParameter1, TParameter2, TParameter3, TParameter4, TResult>(
            IEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3,
            IEvaluatorParameter<TParameter4> parameter4, ParameterAction parameterAction)
        {
            // Four arguments give six pairwise checks, all done before any state changes.
            if (ReferenceEquals(parameter1, parameter2))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter2"));
            }
            if (ReferenceEquals(parameter1, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter3"));
            }
            if (ReferenceEquals(parameter1, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter4"));
            }
            if (ReferenceEquals(parameter2, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter3"));
            }
            if (ReferenceEquals(parameter2, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter4"));
            }
            if (ReferenceEquals(parameter3, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter3", "parameter4"));
            }

            OptimizeEvaluators();

            ParameterEvaluator<TParameter1> newParameter1 = parameter1.GetEvaluator(this);
            ParameterEvaluator<TParameter2> newParameter2 = parameter2.GetEvaluator(this);
            ParameterEvaluator<TParameter3> newParameter3 = parameter3.GetEvaluator(this);
            ParameterEvaluator<TParameter4> newParameter4 = parameter4.GetEvaluator(this);

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            // A default-valued parameter that is not among the four supplied is activated inside
            // this call.
            ValidateParameters(potentialParameters, parameterAction, newParameter1, newParameter2, newParameter3,
                               newParameter4);

            EvaluatableParameterEvaluator<TParameter1> evaluator1 = ActivateParameter(newParameter1);
            EvaluatableParameterEvaluator<TParameter2> evaluator2 = ActivateParameter(newParameter2);
            EvaluatableParameterEvaluator<TParameter3> evaluator3 = ActivateParameter(newParameter3);
            EvaluatableParameterEvaluator<TParameter4> evaluator4 = ActivateParameter(newParameter4);

            return new ParameterizedEvaluator4<TParameter1, TParameter2, TParameter3, TParameter4, TResult>(
                evaluatorToParameterize, evaluator1, evaluator2, evaluator3, evaluator4, cachingEvaluators);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameter1">A custom replacement for the special parameter class 1.</param>
        /// <param name="parameter2">A custom replacement for the special parameter class 2.</param>
        /// <param name="parameter3">A custom replacement for the special parameter class 3.</param>
        /// <param name="parameter4">A custom replacement for the special parameter class 4.</param>
        /// <param name="parameter5">A custom replacement for the special parameter class 5.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedEvaluator5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult>
            Parameterize<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult>(
            IEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3,
            IEvaluatorParameter<TParameter4> parameter4, IEvaluatorParameter<TParameter5> parameter5,
            ParameterAction parameterAction)
        {
            // Five arguments give ten pairwise checks.
            if (ReferenceEquals(parameter1, parameter2))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter2"));
            }
            if (ReferenceEquals(parameter1, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter3"));
            }
            if (ReferenceEquals(parameter1, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter4"));
            }
            if (ReferenceEquals(parameter1, parameter5))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter5"));
            }
            if (ReferenceEquals(parameter2, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter3"));
            }
            if (ReferenceEquals(parameter2, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter4"));
            }
            if (ReferenceEquals(parameter2, parameter5))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter5"));
            }
            if (ReferenceEquals(parameter3, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter3", "parameter4"));
            }
            if (ReferenceEquals(parameter3, parameter5))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter3", "parameter5"));
            }
            if (ReferenceEquals(parameter4, parameter5))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter4", "parameter5"));
            }

            OptimizeEvaluators();

            ParameterEvaluator<TParameter1> newParameter1 = parameter1.GetEvaluator(this);
            ParameterEvaluator<TParameter2> newParameter2 = parameter2.GetEvaluator(this);
            ParameterEvaluator<TParameter3> newParameter3 = parameter3.GetEvaluator(this);
            ParameterEvaluator<TParameter4> newParameter4 = parameter4.GetEvaluator(this);
            ParameterEvaluator<TParameter5> newParameter5 = parameter5.GetEvaluator(this);

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            // Validation may activate unsupplied default parameters. It does so only after all of
            // its checks have passed.
            ValidateParameters(potentialParameters, parameterAction, newParameter1, newParameter2, newParameter3,
                               newParameter4, newParameter5);

            EvaluatableParameterEvaluator<TParameter1> evaluator1 = ActivateParameter(newParameter1);
            EvaluatableParameterEvaluator<TParameter2> evaluator2 = ActivateParameter(newParameter2);
            EvaluatableParameterEvaluator<TParameter3> evaluator3 = ActivateParameter(newParameter3);
            EvaluatableParameterEvaluator<TParameter4> evaluator4 = ActivateParameter(newParameter4);
            EvaluatableParameterEvaluator<TParameter5> evaluator5 = ActivateParameter(newParameter5);

            return new ParameterizedEvaluator5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult>(
                    evaluatorToParameterize, evaluator1, evaluator2, evaluator3, evaluator4, evaluator5, cachingEvaluators);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluator<TResult> Parameterize<TResult>(
            MotionEvaluator<TResult> evaluatorToParameterize)
        {
            return Parameterize(evaluatorToParameterize, ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluator1<TParameter1, TResult> Parameterize<TParameter1, TResult>(
            MotionEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1)
        {
            return Parameterize<TParameter1, TResult>(evaluatorToParameterize, parameter1,
                                                      ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluator2<TParameter1, TParameter2, TResult>
            Parameterize<TParameter1, TParameter2, TResult>(
            MotionEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2)
        {
            return Parameterize<TParameter1, TParameter2, TResult>(evaluatorToParameterize, parameter1, parameter2,
                                                                   ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluator3<TParameter1, TParameter2, TParameter3, TResult>
            Parameterize<TParameter1, TParameter2, TParameter3, TResult>(
            MotionEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3)
        {
            return Parameterize<TParameter1, TParameter2, TParameter3, TResult>(evaluatorToParameterize, parameter1,
                                                                                parameter2, parameter3,
                                                                                ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluator4<TParameter1, TParameter2, TParameter3, TParameter4, TResult>
            Parameterize<TParameter1, TParameter2, TParameter3, TParameter4, TResult>(
            MotionEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3,
            IEvaluatorParameter<TParameter4> parameter4)
        {
            return Parameterize<TParameter1, TParameter2, TParameter3, TParameter4, TResult>(
                evaluatorToParameterize, parameter1, parameter2, parameter3, parameter4,
                ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data
        /// sources
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluator5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult>
            Parameterize<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult>(
            MotionEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3,
            IEvaluatorParameter<TParameter4> parameter4, IEvaluatorParameter<TParameter5> parameter5)
        {
            return Parameterize<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult>(
                evaluatorToParameterize, parameter1, parameter2, parameter3, parameter4, parameter5,
                ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluator<TResult> Parameterize<TResult>(
            MotionEvaluator<TResult> evaluatorToParameterize, ParameterAction parameterAction)
        {
            // This is the same order as the IEvaluator overload: optimize, walk, validate.
            // Wrappers are in place before the walk collects them.
            OptimizeEvaluators();

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            ValidateParameters(potentialParameters, parameterAction);

            return new ParameterizedMotionEvaluator<TResult>(evaluatorToParameterize, cachingEvaluators);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameter1">A custom replacement for the special parameter class 1.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluator1<TParameter1, TResult> Parameterize<TParameter1, TResult>(
            MotionEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            ParameterAction parameterAction)
        {
            OptimizeEvaluators();

            // The parameter evaluator must be the same instance the tree was built with, or
            // validation treats it as surplus.
            ParameterEvaluator<TParameter1> newParameter1 = parameter1.GetEvaluator(this);

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            ValidateParameters(potentialParameters, parameterAction, newParameter1);

            EvaluatableParameterEvaluator<TParameter1> evaluator1 = ActivateParameter(newParameter1);

            return new ParameterizedMotionEvaluator1<TParameter1, TResult>(evaluatorToParameterize, evaluator1,
                                                                           cachingEvaluators);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameter1">A custom replacement for the special parameter class 1.</param>
        /// <param name="parameter2">A custom replacement for the special parameter class 2.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluator2<TParameter1, TParameter2, TResult>
            Parameterize<TParameter1, TParameter2, TResult>(
            MotionEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, ParameterAction parameterAction)
        {
            // Checked before OptimizeEvaluators so a duplicate argument leaves the group
            // untouched.
            if (ReferenceEquals(parameter1, parameter2))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter2"));
            }

            OptimizeEvaluators();

            ParameterEvaluator<TParameter1> newParameter1 = parameter1.GetEvaluator(this);
            ParameterEvaluator<TParameter2> newParameter2 = parameter2.GetEvaluator(this);

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            ValidateParameters(potentialParameters, parameterAction, newParameter1, newParameter2);

            // Activation follows validation, so a rejected call rewires nothing.
            EvaluatableParameterEvaluator<TParameter1> evaluator1 = ActivateParameter(newParameter1);
            EvaluatableParameterEvaluator<TParameter2> evaluator2 = ActivateParameter(newParameter2);

            return new ParameterizedMotionEvaluator2<TParameter1, TParameter2, TResult>(
                evaluatorToParameterize, evaluator1, evaluator2, cachingEvaluators);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameter1">A custom replacement for the special parameter class 1.</param>
        /// <param name="parameter2">A custom replacement for the special parameter class 2.</param>
        /// <param name="parameter3">A custom replacement for the special parameter class 3.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluator3<TParameter1, TParameter2, TParameter3, TResult>
            Parameterize<TParameter1, TParameter2, TParameter3, TResult>(
            MotionEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3,
            ParameterAction parameterAction)
        {
            // Pairwise reference checks on the supplied objects. The pair names in the message
            // follow argument order.
            if (ReferenceEquals(parameter1, parameter2))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter2"));
            }
            if (ReferenceEquals(parameter1, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter3"));
            }
            if (ReferenceEquals(parameter2, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter3"));
            }

            OptimizeEvaluators();

            ParameterEvaluator<TParameter1> newParameter1 = parameter1.GetEvaluator(this);
            ParameterEvaluator<TParameter2> newParameter2 = parameter2.GetEvaluator(this);
            ParameterEvaluator<TParameter3> newParameter3 = parameter3.GetEvaluator(this);

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            ValidateParameters(potentialParameters, parameterAction, newParameter1, newParameter2, newParameter3);

            // Each activation swaps references in every parent of that parameter's node across the
            // group.
            EvaluatableParameterEvaluator<TParameter1> evaluator1 = ActivateParameter(newParameter1);
            EvaluatableParameterEvaluator<TParameter2> evaluator2 = ActivateParameter(newParameter2);
            EvaluatableParameterEvaluator<TParameter3> evaluator3 = ActivateParameter(newParameter3);

            return new ParameterizedMotionEvaluator3<TParameter1, TParameter2, TParameter3, TResult>(
                evaluatorToParameterize, evaluator1, evaluator2, evaluator3, cachingEvaluators);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameter1">A custom replacement for the special parameter class 1.</param>
        /// <param name="parameter2">A custom replacement for the special parameter class 2.</param>
        /// <param name="parameter3">A custom replacement for the special parameter class 3.</param>
        /// <param name="parameter4">A custom replacement for the special parameter class 4.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluator4<TParameter1, TParameter2, TParameter3, TParameter4, TResult> Parameterize
            <TParameter1, TParameter2, TParameter3, TParameter4, TResult>(
            MotionEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3,
            IEvaluatorParameter<TParameter4> parameter4, ParameterAction parameterAction)
        {
            // Six pairwise checks for four arguments, all done before optimization.
            if (ReferenceEquals(parameter1, parameter2))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter2"));
            }
            if (ReferenceEquals(parameter1, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter3"));
            }
            if (ReferenceEquals(parameter1, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter4"));
            }
            if (ReferenceEquals(parameter2, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter3"));
            }
            if (ReferenceEquals(parameter2, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter4"));
            }
            if (ReferenceEquals(parameter3, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter3", "parameter4"));
            }

            OptimizeEvaluators();

            ParameterEvaluator<TParameter1> newParameter1 = parameter1.GetEvaluator(this);
            ParameterEvaluator<TParameter2> newParameter2 = parameter2.GetEvaluator(this);
            ParameterEvaluator<TParameter3> newParameter3 = parameter3.GetEvaluator(this);
            ParameterEvaluator<TParameter4> newParameter4 = parameter4.GetEvaluator(this);

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            // Throws before activation when the supplied set does not match the parameters in the
            // tree, as parameterAction dictates.
            ValidateParameters(potentialParameters, parameterAction, newParameter1, newParameter2, newParameter3,
                               newParameter4);

            EvaluatableParameterEvaluator<TParameter1> evaluator1 = ActivateParameter(newParameter1);
            EvaluatableParameterEvaluator<TParameter2> evaluator2 = ActivateParameter(newParameter2);
            EvaluatableParameterEvaluator<TParameter3> evaluator3 = ActivateParameter(newParameter3);
            EvaluatableParameterEvaluator<TParameter4> evaluator4 = ActivateParameter(newParameter4);

            return new ParameterizedMotionEvaluator4<TParameter1, TParameter2, TParameter3, TParameter4, TResult>(
                evaluatorToParameterize, evaluator1, evaluator2, evaluator3, evaluator4, cachingEvaluators);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameter1">A custom replacement for the special parameter class 1.</param>
        /// <param name="parameter2">A custom replacement for the special parameter class 2.</param>
        /// <param name="parameter3">A custom replacement for the special parameter class 3.</param>
        /// <param name="parameter4">A custom replacement for the special parameter class 4.</param>
        /// <param name="parameter5">A custom replacement for the special parameter class 5.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluator5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult>
            Parameterize<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult>(
            MotionEvaluator<TResult> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3,
            IEvaluatorParameter<TParameter4> parameter4, IEvaluatorParameter<TParameter5> parameter5,
            ParameterAction parameterAction)
        {
            // Ten pairwise checks for five arguments.
            if (ReferenceEquals(parameter1, parameter2))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter2"));
            }
            if (ReferenceEquals(parameter1, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter3"));
            }
            if (ReferenceEquals(parameter1, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter4"));
            }
            if (ReferenceEquals(parameter1, parameter5))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter5"));
            }
            if (ReferenceEquals(parameter2, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter3"));
            }
            if (ReferenceEquals(parameter2, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter4"));
            }
            if (ReferenceEquals(parameter2, parameter5))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter5"));
            }
            if (ReferenceEquals(parameter3, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter3", "parameter4"));
            }
            if (ReferenceEquals(parameter3, parameter5))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter3", "parameter5"));
            }
            if (ReferenceEquals(parameter4, parameter5))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter4", "parameter5"));
            }

            OptimizeEvaluators();

            ParameterEvaluator<TParameter1> newParameter1 = parameter1.GetEvaluator(this);
            ParameterEvaluator<TParameter2> newParameter2 = parameter2.GetEvaluator(this);
            ParameterEvaluator<TParameter3> newParameter3 = parameter3.GetEvaluator(this);
            ParameterEvaluator<TParameter4> newParameter4 = parameter4.GetEvaluator(this);
            ParameterEvaluator<TParameter5> newParameter5 = parameter5.GetEvaluator(this);

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            ValidateParameters(potentialParameters, parameterAction, newParameter1, newParameter2, newParameter3,
                               newParameter4, newParameter5);

            // A null result here means that parameter evaluator was not created in this group.
            EvaluatableParameterEvaluator<TParameter1> evaluator1 = ActivateParameter(newParameter1);
            EvaluatableParameterEvaluator<TParameter2> evaluator2 = ActivateParameter(newParameter2);
            EvaluatableParameterEvaluator<TParameter3> evaluator3 = ActivateParameter(newParameter3);
            EvaluatableParameterEvaluator<TParameter4> evaluator4 = ActivateParameter(newParameter4);
            EvaluatableParameterEvaluator<TParameter5> evaluator5 = ActivateParameter(newParameter5);

            return new ParameterizedMotionEvaluator5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult>(
                    evaluatorToParameterize, evaluator1, evaluator2, evaluator3, evaluator4, evaluator5, cachingEvaluators);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluatorWithDerivativeType<TResult, TResultDerivative> Parameterize<TResult, TResultDerivative>(
            MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize)
        {
            return Parameterize(evaluatorToParameterize, ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluatorWithDerivativeType1<TParameter1, TResult, TResultDerivative>
            Parameterize<TParameter1, TResult, TResultDerivative>(
            MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1)
        {
            return Parameterize<TParameter1, TResult, TResultDerivative>(evaluatorToParameterize, parameter1,
                                                      ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluatorWithDerivativeType2<TParameter1, TParameter2, TResult, TResultDerivative>
            Parameterize<TParameter1, TParameter2, TResult, TResultDerivative>(
            MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2)
        {
            return Parameterize<TParameter1, TParameter2, TResult, TResultDerivative>(evaluatorToParameterize, parameter1, parameter2,
                                                                   ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluatorWithDerivativeType3<TParameter1, TParameter2, TParameter3, TResult, TResultDerivative>
            Parameterize<TParameter1, TParameter2, TParameter3, TResult, TResultDerivative>(
            MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3)
        {
            return Parameterize<TParameter1, TParameter2, TParameter3, TResult, TResultDerivative>(evaluatorToParameterize, parameter1,
                                                                                parameter2, parameter3,
                                                                                ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluatorWithDerivativeType4<TParameter1, TParameter2, TParameter3, TParameter4, TResult, TResultDerivative>
            Parameterize<TParameter1, TParameter2, TParameter3, TParameter4, TResult, TResultDerivative>(
            MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3,
            IEvaluatorParameter<TParameter4> parameter4)
        {
            return Parameterize<TParameter1, TParameter2, TParameter3, TParameter4, TResult, TResultDerivative>(
                evaluatorToParameterize, parameter1, parameter2, parameter3, parameter4,
                ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data
        /// sources
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluatorWithDerivativeType5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult, TResultDerivative>
            Parameterize<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult, TResultDerivative>(
            MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3,
            IEvaluatorParameter<TParameter4> parameter4, IEvaluatorParameter<TParameter5> parameter5)
        {
            return Parameterize<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult, TResultDerivative>(
                evaluatorToParameterize, parameter1, parameter2, parameter3, parameter4, parameter5,
                ParameterAction.ThrowForAllSpecialCases);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluatorWithDerivativeType<TResult, TResultDerivative> Parameterize<TResult, TResultDerivative>(
            MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize, ParameterAction parameterAction)
        {
            // Optimization must precede the walk for the caching list to include the wrappers it
            // creates.
            OptimizeEvaluators();

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            ValidateParameters(potentialParameters, parameterAction);

            return new ParameterizedMotionEvaluatorWithDerivativeType<TResult, TResultDerivative>(evaluatorToParameterize, cachingEvaluators);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameter1">A custom replacement for the special parameter class 1.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluatorWithDerivativeType1<TParameter1, TResult, TResultDerivative> Parameterize<TParameter1, TResult, TResultDerivative>(
            MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            ParameterAction parameterAction)
        {
            OptimizeEvaluators();

            // The evaluator obtained here is what validation looks for among the parameters found
            // in the tree.
            ParameterEvaluator<TParameter1> newParameter1 = parameter1.GetEvaluator(this);

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            ValidateParameters(potentialParameters, parameterAction, newParameter1);

            EvaluatableParameterEvaluator<TParameter1> evaluator1 = ActivateParameter(newParameter1);

            return new ParameterizedMotionEvaluatorWithDerivativeType1<TParameter1, TResult, TResultDerivative>(evaluatorToParameterize, evaluator1,
                                                                           cachingEvaluators);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameter1">A custom replacement for the special parameter class 1.</param>
        /// <param name="parameter2">A custom replacement for the special parameter class 2.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluatorWithDerivativeType2<TParameter1, TParameter2, TResult, TResultDerivative>
            Parameterize<TParameter1, TParameter2, TResult, TResultDerivative>(
            MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, ParameterAction parameterAction)
        {
            // The reference check comes first, so a duplicate argument fails before any
            // optimization or rewiring.
            if (ReferenceEquals(parameter1, parameter2))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter2"));
            }

            OptimizeEvaluators();

            ParameterEvaluator<TParameter1> newParameter1 = parameter1.GetEvaluator(this);
            ParameterEvaluator<TParameter2> newParameter2 = parameter2.GetEvaluator(this);

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            ValidateParameters(potentialParameters, parameterAction, newParameter1, newParameter2);

            // Activation after validation, so a rejected call leaves parent references unchanged.
            EvaluatableParameterEvaluator<TParameter1> evaluator1 = ActivateParameter(newParameter1);
            EvaluatableParameterEvaluator<TParameter2> evaluator2 = ActivateParameter(newParameter2);

            return new ParameterizedMotionEvaluatorWithDerivativeType2<TParameter1, TParameter2, TResult, TResultDerivative>(
                evaluatorToParameterize, evaluator1, evaluator2, cachingEvaluators);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameter1">A custom replacement for the special parameter class 1.</param>
        /// <param name="parameter2">A custom replacement for the special parameter class 2.</param>
        /// <param name="parameter3">A custom replacement for the special parameter class 3.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluatorWithDerivativeType3<TParameter1, TParameter2, TParameter3, TResult, TResultDerivative>
            Parameterize<TParameter1, TParameter2, TParameter3, TResult, TResultDerivative>(
            MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3,
            ParameterAction parameterAction)
        {
            // Every pair of the three supplied objects is compared by reference.
            if (ReferenceEquals(parameter1, parameter2))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter2"));
            }
            if (ReferenceEquals(parameter1, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter3"));
            }
            if (ReferenceEquals(parameter2, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter3"));
            }

            OptimizeEvaluators();

            ParameterEvaluator<TParameter1> newParameter1 = parameter1.GetEvaluator(this);
            ParameterEvaluator<TParameter2> newParameter2 = parameter2.GetEvaluator(this);
            ParameterEvaluator<TParameter3> newParameter3 = parameter3.GetEvaluator(this);

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            ValidateParameters(potentialParameters, parameterAction, newParameter1, newParameter2, newParameter3);

            // Each call rewires all group-wide parents of the matching parameter node.
            EvaluatableParameterEvaluator<TParameter1> evaluator1 = ActivateParameter(newParameter1);
            EvaluatableParameterEvaluator<TParameter2> evaluator2 = ActivateParameter(newParameter2);
            EvaluatableParameterEvaluator<TParameter3> evaluator3 = ActivateParameter(newParameter3);

            return new ParameterizedMotionEvaluatorWithDerivativeType3<TParameter1, TParameter2, TParameter3, TResult, TResultDerivative>(
                evaluatorToParameterize, evaluator1, evaluator2, evaluator3, cachingEvaluators);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameter1">A custom replacement for the special parameter class 1.</param>
        /// <param name="parameter2">A custom replacement for the special parameter class 2.</param>
        /// <param name="parameter3">A custom replacement for the special parameter class 3.</param>
        /// <param name="parameter4">A custom replacement for the special parameter class 4.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluatorWithDerivativeType4<TParameter1, TParameter2, TParameter3, TParameter4, TResult, TResultDerivative> Parameterize
            <TParameter1, TParameter2, TParameter3, TParameter4, TResult, TResultDerivative>(
            MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3,
            IEvaluatorParameter<TParameter4> parameter4, ParameterAction parameterAction)
        {
            // Six pairwise checks precede every state change.
            if (ReferenceEquals(parameter1, parameter2))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter2"));
            }
            if (ReferenceEquals(parameter1, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter3"));
            }
            if (ReferenceEquals(parameter1, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter4"));
            }
            if (ReferenceEquals(parameter2, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter3"));
            }
            if (ReferenceEquals(parameter2, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter4"));
            }
            if (ReferenceEquals(parameter3, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter3", "parameter4"));
            }

            OptimizeEvaluators();

            ParameterEvaluator<TParameter1> newParameter1 = parameter1.GetEvaluator(this);
            ParameterEvaluator<TParameter2> newParameter2 = parameter2.GetEvaluator(this);
            ParameterEvaluator<TParameter3> newParameter3 = parameter3.GetEvaluator(this);
            ParameterEvaluator<TParameter4> newParameter4 = parameter4.GetEvaluator(this);

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            // Default-valued parameters that are not supplied are activated within this call once
            // the checks pass.
            ValidateParameters(potentialParameters, parameterAction, newParameter1, newParameter2, newParameter3,
                               newParameter4);

            EvaluatableParameterEvaluator<TParameter1> evaluator1 = ActivateParameter(newParameter1);
            EvaluatableParameterEvaluator<TParameter2> evaluator2 = ActivateParameter(newParameter2);
            EvaluatableParameterEvaluator<TParameter3> evaluator3 = ActivateParameter(newParameter3);
            EvaluatableParameterEvaluator<TParameter4> evaluator4 = ActivateParameter(newParameter4);

            return new ParameterizedMotionEvaluatorWithDerivativeType4<TParameter1, TParameter2, TParameter3, TParameter4, TResult, TResultDerivative>(
                evaluatorToParameterize, evaluator1, evaluator2, evaluator3, evaluator4, cachingEvaluators);
        }

        /// <summary>
        /// Creates a parameterized evaluator based on evaluatorToParameterize replacing special classes with data sources.
        /// The behavior of the parameterization is driven by one of the options found in ParameterAction.  By default, if
        /// any special classes are not replaced with data sources, an exception will be thrown.
        /// </summary>
        /// <param name="evaluatorToParameterize">The evaluator in the evaluator group to build from.</param>
        /// <param name="parameter1">A custom replacement for the special parameter class 1.</param>
        /// <param name="parameter2">A custom replacement for the special parameter class 2.</param>
        /// <param name="parameter3">A custom replacement for the special parameter class 3.</param>
        /// <param name="parameter4">A custom replacement for the special parameter class 4.</param>
        /// <param name="parameter5">A custom replacement for the special parameter class 5.</param>
        /// <param name="parameterAction">The parameter types.</param>
        /// <returns>A ParameterizedEvaluator that contains evaluators from the EvaluatorGroup with parameter
        /// evaluators replaced with newly instantiated data sources.</returns>
        public ParameterizedMotionEvaluatorWithDerivativeType5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult, TResultDerivative>
            Parameterize<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult, TResultDerivative>(
            MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize, IEvaluatorParameter<TParameter1> parameter1,
            IEvaluatorParameter<TParameter2> parameter2, IEvaluatorParameter<TParameter3> parameter3,
            IEvaluatorParameter<TParameter4> parameter4, IEvaluatorParameter<TParameter5> parameter5,
            ParameterAction parameterAction)
        {
            // Ten pairwise reference checks for five arguments.
            if (ReferenceEquals(parameter1, parameter2))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter2"));
            }
            if (ReferenceEquals(parameter1, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter3"));
            }
            if (ReferenceEquals(parameter1, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter4"));
            }
            if (ReferenceEquals(parameter1, parameter5))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter1", "parameter5"));
            }
            if (ReferenceEquals(parameter2, parameter3))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter3"));
            }
            if (ReferenceEquals(parameter2, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter4"));
            }
            if (ReferenceEquals(parameter2, parameter5))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter2", "parameter5"));
            }
            if (ReferenceEquals(parameter3, parameter4))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter3", "parameter4"));
            }
            if (ReferenceEquals(parameter3, parameter5))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter3", "parameter5"));
            }
            if (ReferenceEquals(parameter4, parameter5))
            {
                throw new InvalidOperationException(
                    String.Format(CoreLocalization.EvaluatorParametersMustBeUnique, "parameter4", "parameter5"));
            }

            OptimizeEvaluators();

            ParameterEvaluator<TParameter1> newParameter1 = parameter1.GetEvaluator(this);
            ParameterEvaluator<TParameter2> newParameter2 = parameter2.GetEvaluator(this);
            ParameterEvaluator<TParameter3> newParameter3 = parameter3.GetEvaluator(this);
            ParameterEvaluator<TParameter4> newParameter4 = parameter4.GetEvaluator(this);
            ParameterEvaluator<TParameter5> newParameter5 = parameter5.GetEvaluator(this);

            List<IParameterEvaluator> potentialParameters;
            List<ICachingEvaluator> cachingEvaluators;
            FindParametersAndCachingEvaluators(evaluatorToParameterize, out potentialParameters, out cachingEvaluators);

            // Any validation failure throws before the activations below run.
            ValidateParameters(potentialParameters, parameterAction, newParameter1, newParameter2, newParameter3,
                               newParameter4, newParameter5);

            EvaluatableParameterEvaluator<TParameter1> evaluator1 = ActivateParameter(newParameter1);
            EvaluatableParameterEvaluator<TParameter2> evaluator2 = ActivateParameter(newParameter2);
            EvaluatableParameterEvaluator<TParameter3> evaluator3 = ActivateParameter(newParameter3);
            EvaluatableParameterEvaluator<TParameter4> evaluator4 = ActivateParameter(newParameter4);
            EvaluatableParameterEvaluator<TParameter5> evaluator5 = ActivateParameter(newParameter5);

            return new ParameterizedMotionEvaluatorWithDerivativeType5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult, TResultDerivative>(
                    evaluatorToParameterize, evaluator1, evaluator2, evaluator3, evaluator4, evaluator5, cachingEvaluators);
        }

        /// <summary>
        /// Walks the subtree under node and collects parameter evaluators and caching evaluators
        /// without duplicates. A shared subtree is walked once per path that reaches it. The
        /// Contains checks keep repeated finds out of the lists, and recursion depth equals nesting
        /// depth.
        /// </summary>
        private void FindParametersAndCachingEvaluators(EvaluatorNode node, List<IParameterEvaluator> parameters,
                                                        List<ICachingEvaluator> cachingEvaluators)
        {
            // An evaluator that is itself a caching evaluator is collected whether or not it
            // depends on a parameter.
            ICachingEvaluator cachingEvaluator = node.Evaluator as ICachingEvaluator;
            if (cachingEvaluator != null && !cachingEvaluators.Contains(cachingEvaluator))
            {
                cachingEvaluators.Add(cachingEvaluator);
            }
            cachingEvaluator = node.CachingEvaluator as ICachingEvaluator;
            // A wrapper made by OptimizeEvaluators is collected only for parameter-dependent
            // nodes. Wrappers of parameter-free nodes hold values that do not vary with the
            // parameters and are left out of the list.
            if (node.DependsOnParameter && cachingEvaluator != null && !cachingEvaluators.Contains(cachingEvaluator))
            {
                cachingEvaluators.Add(cachingEvaluator);
            }
            // Nodes whose callback threw have a null Evaluator. Every cast here then yields null,
            // and the node is skipped apart from its children.
            IParameterEvaluator parameter = node.Evaluator as IParameterEvaluator;
            if (parameter != null && !parameters.Contains(parameter))
            {
                parameters.Add(parameter);
            }
            foreach (EvaluatorNode child in node.Children)
            {
                FindParametersAndCachingEvaluators(child, parameters, cachingEvaluators);
            }
        }

        /// <summary>
        /// Used for unsupplied parameters that have defaults. The evaluatable instance is not
        /// returned, and only the parents that referenced the old parameter are rewired to it.
        /// </summary>
        private void ActivateParameter(IParameterEvaluator oldParameter)
        {
            EvaluatorNode node;
            // A parameter that was not created in this group has no node, and nothing is changed.
            if (m_evaluatorToNode.TryGetValue((IEvaluator)oldParameter, out node))
            {
                IParameterEvaluator newParameter = oldParameter.GetEvaluatableInstance();
                CopyContext copyContext = new CopyContext();
                copyContext.AddObjectMapping(oldParameter, newParameter);
                // These are all parents of the parameter's node anywhere in the group, not only
                // those under the evaluator being parameterized. Duplicate entries update the same
                // parent more than once.
                foreach (EvaluatorNode parent in node.Parents)
                {
                    // The root and placeholder parents carry no evaluator, so they are skipped.
                    if (parent.Evaluator != null)
                    {
                        parent.Evaluator.UpdateEvaluatorReferences(copyContext);
                    }
                }
            }
        }

        /// <summary>
        /// Swaps the given parameter evaluator for its evaluatable instance in every parent
        /// evaluator and returns that instance for the parameterized result.
        /// </summary>
        private EvaluatableParameterEvaluator<T> ActivateParameter<T>(ParameterEvaluator<T> oldParameter)
        {
            EvaluatorNode node;
            if (!m_evaluatorToNode.TryGetValue((IEvaluator)oldParameter, out node))
            {
                // This happens when the parameter evaluator was not created through this group.
                // The caller then receives null for this parameter.
                return null;
            }

            EvaluatableParameterEvaluator<T> evaluatableParameter = oldParameter.GetEvaluatableInstance();
            CopyContext copyContext = new CopyContext();
            // The mapping is typed as ParameterEvaluator<T>, so parents are rewired from the exact
            // instance stored in the node.
            copyContext.AddObjectMapping<ParameterEvaluator<T>>(oldParameter, evaluatableParameter);
            foreach (EvaluatorNode parent in node.Parents)
            {
                if (parent.Evaluator != null)
                {
                    parent.Evaluator.UpdateEvaluatorReferences(copyContext);
                }
            }

            return evaluatableParameter;
        }

        /// <summary>
        /// Checks the supplied parameters against those found in the tree and throws before any
        /// reference is changed. Only when every check passes does it activate the unsupplied
        /// parameters that have defaults.
        /// </summary>
        private void ValidateParameters(List<IParameterEvaluator> potentialParameters, ParameterAction parameterAction,
                                        params IParameterEvaluator[] actualParameters)
        {
            // Each flag is tested on its own, so a ParameterAction that combines both allows
            // surplus and missing parameters together.
            bool surplusParametersAllowed = (parameterAction & ParameterAction.AllowSurplusParameters) ==
                                                ParameterAction.AllowSurplusParameters;
            bool missingParametersAllowed = (parameterAction & ParameterAction.AllowMissingParameters) ==
                                                ParameterAction.AllowMissingParameters;

            // Parameters with a default value may go unsupplied and are activated afterwards. Only
            // those without one can be missing.
            List<IParameterEvaluator> defaultValueParameters = new List<IParameterEvaluator>();
            List<IParameterEvaluator> noDefaultValueParameters = new List<IParameterEvaluator>();
            foreach (IParameterEvaluator parameter in potentialParameters)
            {
                if (parameter.HasDefaultValue)
                {
                    defaultValueParameters.Add(parameter);
                }
                else
                {
                    noDefaultValueParameters.Add(parameter);
                }
            }

            // Taken before the loop removes anything, so the error message can report the total
            // number required.
            int initialNoDefaultParameterCount = noDefaultValueParameters.Count;

            int actualParameterIndex = 0;
            for (int i = 0; i < actualParameters.Length; i++)
            {
                IParameterEvaluator actualParameter = actualParameters[i];
                // Incremented before use, so the index is 1-based and matches the parameterN
                // argument names. For example, a bad second entry is reported as "parameter2".
                actualParameterIndex++;

                // Contains compares by Equals. A supplied parameter counts only if it matches an
                // evaluator found while walking the tree.
                if (potentialParameters.Contains(actualParameter))
                {
                    // Removed from both lists, so a supplied parameter is neither counted as
                    // missing nor activated again as an unused default.
                    noDefaultValueParameters.Remove(actualParameter);
                    defaultValueParameters.Remove(actualParameter);
                }
                else if (!surplusParametersAllowed)
                {
                    throw new ArgumentException(CoreLocalization.ParameterIsNotAParameter,
                                                "parameter" + actualParameterIndex);
                }
            }

            // This is reachable when the same parameter evaluator is supplied twice. For example,
            // with one parameter in the tree and actuals [p, p], both entries pass the loop, and
            // then 2 > 1 throws.
            if (!surplusParametersAllowed && actualParameters.Length > potentialParameters.Count)
            {
                throw new ArgumentException(String.Format(CoreLocalization.EvaluatorParametersTooMany,
                                                          potentialParameters.Count, actualParameters.Length),
                                            "evaluatorToParameterize");
            }

            // Worked numbers: with 3 required parameters in the tree and 1 of them supplied, 2
            // remain and the message receives (3, 1), the total required and the number supplied.
            if (!missingParametersAllowed && noDefaultValueParameters.Count > 0)
            {
                throw new ArgumentException(String.Format
                    (CoreLocalization.EvaluatorParametersRequiredParametersMissing, initialNoDefaultParameterCount,
                     initialNoDefaultParameterCount - noDefaultValueParameters.Count), "evaluatorToParameterize");
            }

            // This step runs only after every check has passed, so a thrown argument error leaves
            // all references as they were. Required parameters left missing under
            // AllowMissingParameters are not activated here.
            foreach (IParameterEvaluator unusedParameter in defaultValueParameters)
            {
                ActivateParameter(unusedParameter);
            }
        }

        #endregion
    }
}
