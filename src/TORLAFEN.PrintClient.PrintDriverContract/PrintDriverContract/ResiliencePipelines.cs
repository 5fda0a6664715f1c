/*
 * Shared Polly retry pipelines, built once and reused across calls and threads. With no
 * ShouldHandle set, each one retries any exception except OperationCanceledException.
 */
using Polly;
using Polly.Retry;
using System;

namespace TORLAFEN.PrintClient.PrintDriverContract
{
    public static class ResiliencePipelines
    {
        /// <summary>
        /// Waits double from 2 s with no jitter: 2, 4 and 8 s before the three retries. After the
        /// fourth failed attempt, the last exception is rethrown.
        /// </summary>
        public static readonly ResiliencePipeline Retry3Times = new ResiliencePipelineBuilder()
                                       .AddRetry(new RetryStrategyOptions
                                       {
                                           BackoffType = DelayBackoffType.Exponential,
                                           Delay = TimeSpan.FromSeconds(2), // initial delay
                                           MaxRetryAttempts = 3
                                       })
                                       .Build();

        /// <summary>
        /// Starts near 1 s with jitter and roughly doubles each time up to 600 s, so after about
        /// ten tries the waits stay around ten minutes. The retry count is int.MaxValue.
        /// </summary>
        public static readonly ResiliencePipeline RetryForever = new ResiliencePipelineBuilder()
                               .AddRetry(new RetryStrategyOptions
                               {
                                   BackoffType = DelayBackoffType.Exponential,
                                   MaxDelay = TimeSpan.FromSeconds(600),
                                   UseJitter = true,
                                   Delay = TimeSpan.FromSeconds(1), // initial delay
                                   MaxRetryAttempts = int.MaxValue
                               })
                               .Build();

        /// <summary>
        /// Retries every 10 s with no growth, up to int.MaxValue times.
        /// </summary>
        public static readonly ResiliencePipeline RetryEvery10Seconds = new ResiliencePipelineBuilder()
                               .AddRetry(new RetryStrategyOptions
                               {
                                   BackoffType = DelayBackoffType.Constant,
                                   Delay = TimeSpan.FromSeconds(10), // 10s recovering time
                                   MaxRetryAttempts = int.MaxValue
                               })
                               .Build();
    }
}
