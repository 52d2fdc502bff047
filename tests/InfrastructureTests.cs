using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Infrastructure.Threading;
using VALLELOR.Foundation.Time;
using Xunit;

namespace VALLELOR.Tests
{
    public class InfrastructureTests
    {
        /// <summary>A key whose hash code is chosen, to force equal hashes and shared hash chunks.</summary>
        private sealed class Key
        {
            public readonly int Id;
            private readonly int m_hash;
            public Key(int id, int hash) { Id = id; m_hash = hash; }
            public override int GetHashCode() { return m_hash; }
            public override bool Equals(object obj) { Key other = obj as Key; return other != null && other.Id == Id; }
        }

        private static PersistentDictionary<TKey, int> AddAll<TKey>(PersistentDictionary<TKey, int> d, IEnumerable<TKey> keys, int offset)
        {
            PersistentDictionaryAddResult result;
            foreach (TKey key in keys)
            {
                d = d.Add(key, key.GetHashCode() + offset, out result);
            }
            return d;
        }

        [Fact]
        public void PersistentDictionaryAddsFindsAndKeepsOldVersions()
        {
            // 2000 keys fill index nodes up to full nodes on the first levels.
            List<int> keys = Enumerable.Range(0, 2000).Select(i => i * 7919).ToList();
            PersistentDictionary<int, int> d = AddAll(PersistentDictionary<int, int>.Empty, keys, 1);
            Assert.Equal(2000, d.Count);
            int value;
            Assert.All(keys, k => Assert.True(d.TryGetValue(k, out value) && value == k + 1));
            Assert.False(d.TryGetValue(5, out value));
            Assert.Equal(keys.OrderBy(k => k), d.Select(p => p.Key).OrderBy(k => k));

            PersistentDictionaryAddResult result;
            PersistentDictionary<int, int> replaced = d.Add(keys[10], -1, out result);
            Assert.Equal(PersistentDictionaryAddResult.ExistingKeyNewValue, result);
            Assert.Equal(2000, replaced.Count);
            Assert.True(replaced.TryGetValue(keys[10], out value) && value == -1);
            Assert.True(d.TryGetValue(keys[10], out value) && value == keys[10] + 1);

            PersistentDictionary<int, int> smaller = d;
            foreach (int k in keys.Skip(1))
            {
                smaller = smaller.Remove(k);
            }
            Assert.Equal(1, smaller.Count);
            Assert.True(smaller.TryGetValue(keys[0], out value));
            Assert.Same(PersistentDictionary<int, int>.Empty, smaller.Remove(keys[0]));
            Assert.Equal(2000, d.Count);
        }

        [Fact]
        public void PersistentDictionaryHandlesEqualAndSharedHashChunks()
        {
            // Equal hashes make a collision node; 0x21 and 0x01 share their lowest five bits.
            Key[] keys = { new Key(1, 7), new Key(2, 7), new Key(3, 7), new Key(4, 0x21), new Key(5, 0x01) };
            PersistentDictionary<Key, int> d = AddAll(PersistentDictionary<Key, int>.Empty, keys, 0);
            Assert.Equal(5, d.Count);
            int value;
            foreach (Key k in keys)
            {
                Assert.True(d.TryGetValue(new Key(k.Id, k.GetHashCode()), out value));
            }
            Assert.False(d.TryGetValue(new Key(6, 7), out value));

            PersistentDictionary<Key, int> removed = d.Remove(new Key(2, 7)).Remove(new Key(5, 0x01));
            Assert.Equal(3, removed.Count);
            Assert.False(removed.TryGetValue(new Key(2, 7), out value));
            Assert.True(removed.TryGetValue(new Key(3, 7), out value));
            Assert.True(removed.TryGetValue(new Key(4, 0x21), out value));
            Assert.Equal(new[] { 1, 3, 4 }, removed.Select(p => p.Key.Id).OrderBy(i => i));
            Assert.Same(removed, removed.Remove(new Key(9, 7)));
        }

        /// <summary>Sums its terms and counts its evaluations.</summary>
        private sealed class SumEvaluator : Evaluator<double>
        {
            private readonly IEvaluator<double>[] m_terms;
            public int Calls;

            public SumEvaluator(params IEvaluator<double>[] terms) { m_terms = terms; }

            private SumEvaluator(SumEvaluator existing, CopyContext context) : base(existing, context)
            {
                m_terms = (IEvaluator<double>[])existing.m_terms.Clone();
                UpdateEvaluatorReferences(context);
            }

            public override bool IsThreadSafe { get { return false; } }
            public override bool IsTimeVarying { get { return true; } }
            public override double Evaluate(JulianDate date)
            {
                ++Calls;
                return m_terms.Sum(t => t.Evaluate(date));
            }
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                for (int i = 0; i < m_terms.Length; ++i) m_terms[i] = context.UpdateReference(m_terms[i]);
            }
            public override bool IsAvailable(JulianDate date) { return true; }
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals) { return TimeIntervalCollection.Infinite; }
            public override object Clone(CopyContext context) { return new SumEvaluator(this, context); }
            protected override void Dispose(bool disposing) { }
        }

        private sealed class Parameter : IEvaluatorParameter<double>
        {
            public ParameterEvaluator<double> GetEvaluator(EvaluatorGroup group)
            {
                return group.CreateEvaluator<ParameterEvaluator<double>, Parameter>(Create, this);
            }
            private static ParameterEvaluator<double> Create(EvaluatorGroup group, Parameter parameter)
            {
                return new ParameterEvaluator<double>();
            }
        }

        private static SumEvaluator Leaf(EvaluatorGroup group)
        {
            return new SumEvaluator(new ConstantEvaluator<double>(2.0));
        }

        [Fact]
        public void EvaluatorGroupCachesSharedEvaluatorsAndParameterizesThree()
        {
            JulianDate date = new JulianDate(2451545.0);
            EvaluatorGroup group = new EvaluatorGroup();
            SumEvaluator leaf = group.CreateEvaluator<SumEvaluator>(Leaf);
            SumEvaluator top = group.CreateEvaluator<SumEvaluator>(g => new SumEvaluator(
                g.CreateEvaluator<SumEvaluator>(g2 => new SumEvaluator(g2.CreateEvaluator<SumEvaluator>(Leaf))),
                g.CreateEvaluator<SumEvaluator>(g2 => new SumEvaluator(g2.CreateEvaluator<SumEvaluator>(Leaf)))));
            top = group.UpdateReference(top);
            Assert.Equal(4.0, top.Evaluate(date));
            Assert.Equal(1, leaf.Calls);
            Assert.Equal(4.0, top.Evaluate(date.AddSeconds(1.0)));
            Assert.Equal(2, leaf.Calls);

            Parameter a = new Parameter(), b = new Parameter(), c = new Parameter();
            EvaluatorGroup parameterGroup = new EvaluatorGroup();
            SumEvaluator sum = parameterGroup.CreateEvaluator<SumEvaluator>(
                g => new SumEvaluator(a.GetEvaluator(g), b.GetEvaluator(g), c.GetEvaluator(g)));
            Assert.Throws<ArgumentException>(() => parameterGroup.Parameterize(sum, a, b));
            Assert.Throws<InvalidOperationException>(() => parameterGroup.Parameterize(sum, a, b, a));
            parameterGroup.Parameterize(sum, a, b, ParameterAction.AllowMissingParameters);
            var parameterized = parameterGroup.Parameterize(sum, a, b, c);
            Assert.Equal(6.0, parameterized.Evaluate(date, 1.0, 2.0, 3.0));
            Assert.Equal(60.0, parameterized.Evaluate(date, 10.0, 20.0, 30.0));
        }

        /// <summary>A parameter that is not thread safe, so each worker thread gets its own copy.</summary>
        private sealed class Worker : IThreadAware, ICloneWithContext, IDisposable
        {
            public readonly Worker Original;
            public int DisposedCopies;
            public Worker() { }
            private Worker(Worker original) { Original = original; }
            public bool IsThreadSafe { get { return false; } }
            public object Clone(CopyContext context) { return new Worker(this); }
            public void Dispose() { if (Original != null) Interlocked.Increment(ref Original.DisposedCopies); }
        }

        [Fact]
        public void ParallelForVisitsEachIndexOnceWithACopyPerThread()
        {
            int savedThreads = ThreadingPolicy.NumberOfThreads;
            ThreadingPolicy.NumberOfThreads = 4;
            try
            {
                Worker worker = new Worker();
                object shared = new object();
                int[] visits = new int[1000];
                bool allCopies = true;
                ThreadedCalculation.For(0, visits.Length, worker, shared, null, (w, s, i) =>
                {
                    if (w.Original != worker || s != shared) allCopies = false;
                    Interlocked.Increment(ref visits[i]);
                });
                Assert.All(visits, v => Assert.Equal(1, v));
                Assert.True(allCopies);
                Assert.Equal(4, worker.DisposedCopies);
            }
            finally
            {
                ThreadingPolicy.NumberOfThreads = savedThreads;
            }
        }

        [Fact]
        public void RefusalsThrowTheirOwnExceptionsWithTheirMessages()
        {
            var frozen = Assert.Throws<ObjectFrozenException>(() => TimeIntervalCollection.Empty.Add(new TimeInterval(JulianDate.MinValue, JulianDate.MaxValue)));
            Assert.Contains("frozen", frozen.Message);
            Assert.Contains(typeof(IDisposable).ToString(), new ServiceNotAvailableException(typeof(IDisposable), null).Message);
        }

        [Fact]
        public void EvaluatorGroupEvaluatesAScalarChangedAfterItsFirstEvaluator()
        {
            EvaluatorGroup group = new EvaluatorGroup();
            var scalar = new VALLELOR.Foundation.Geometry.ScalarFixed(1.0);
            scalar.GetEvaluator(group);
            scalar.Value = 2.0;
            Assert.Equal(2.0, scalar.GetEvaluator(group).Evaluate(new JulianDate(2451545.0)));
        }

        /// <summary>Records the thread numbers its workers get.</summary>
        private sealed class Numbered : ThreadedCalculation
        {
            public readonly List<int> Numbers = new List<int>();
            protected override void ExecuteWorker(int threadNumber) { lock (Numbers) Numbers.Add(threadNumber); }
        }

        [Fact]
        public void ThreadedCalculationNumbersItsThreadsFromZeroOnEveryStart()
        {
            int savedThreads = ThreadingPolicy.NumberOfThreads;
            ThreadingPolicy.NumberOfThreads = 2;
            try
            {
                using (Numbered calculation = new Numbered())
                {
                    for (int run = 0; run < 2; ++run)
                    {
                        calculation.Numbers.Clear();
                        calculation.Start();
                        calculation.WaitUntilDone();
                        Assert.Equal(new[] { 0, 1 }, calculation.Numbers.OrderBy(n => n));
                    }
                }
            }
            finally
            {
                ThreadingPolicy.NumberOfThreads = savedThreads;
            }
        }

        [Fact]
        public void MessageQueueRunsAnItemLeftBehindAFinishItemWhenStartedAgain()
        {
            MessageQueue queue = new MessageQueue();
            ManualResetEvent stopped = new ManualResetEvent(false);
            queue.MessageQueueStopped += (sender, e) => stopped.Set();
            int runs = 0;
            // Both items are drained in one batch by the first start.
            queue.Terminate();
            queue.Post(state => ++runs, null);
            queue.StartInNewThread();
            Assert.True(stopped.WaitOne(5000));
            queue.StartInNewThread();
            queue.TerminateAndWait();
            Assert.Equal(1, runs);
        }

        [Fact]
        public void MessageQueueKeepsRunningAfterAnItemThrowsAndHandsASentFailureToTheSender()
        {
            MessageQueue queue = new MessageQueue();
            ManualResetEvent started = new ManualResetEvent(false);
            queue.MessageQueueStarted += (sender, e) => started.Set();
            Thread worker = new Thread(() => { try { queue.Start(); } catch (Exception) { } }) { IsBackground = true };
            worker.Start();
            Assert.True(started.WaitOne(5000));

            queue.Post(state => { throw new InvalidOperationException(); }, null);
            Exception thrown = null;
            Thread sending = new Thread(() => { try { queue.Send(state => { throw new ArgumentException(); }, null); } catch (Exception e) { thrown = e; } }) { IsBackground = true };
            sending.Start();
            Assert.True(sending.Join(5000));
            Assert.IsType<ArgumentException>(thrown.InnerException);

            int runs = 0;
            queue.Send(state => ++runs, null);
            queue.TerminateAndWait();
            Assert.Equal(1, runs);
        }

        [Fact]
        public void RecurringTaskRunsAgainWhenTheSchedulerIsStoppedDuringItsRunAndStarted()
        {
            RecurringTaskScheduler scheduler = new RecurringTaskScheduler(1);
            AutoResetEvent started = new AutoResetEvent(false);
            ManualResetEvent release = new ManualResetEvent(false);
            scheduler.AddTask(Duration.FromSeconds(60.0), () => { started.Set(); release.WaitOne(); });
            scheduler.Start();
            Assert.True(started.WaitOne(5000));
            Thread stopper = new Thread(scheduler.Stop);
            stopper.Start();
            while (scheduler.IsRunning) Thread.Sleep(1);
            release.Set();
            stopper.Join();
            scheduler.Start();
            Assert.True(started.WaitOne(5000));
            scheduler.Stop();
        }
    }
}
