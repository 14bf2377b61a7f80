using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;

namespace Gallerel.SourceGenerators.ActionControllerBase
{
    /// <summary>
    /// Generated actions controller base.
    /// </summary>
    public abstract partial class ActionsControllerGenerated : Gallerel.Libraries.Agent.Controllers.ActionsControllerBase
    {
        #region Action abstract method definitions   

        /// <summary>
        /// GetAIDiagnosticsDetailsViewModelAsync - get 'AI Diagnostics Details ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName);
        
        /// <summary>
        /// GetAWSAccountDetailsViewModelAsync - get 'AWS Account Details ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetAWSAccountDetailsViewModelAsync(string resourceName, string applicationName);
        
        /// <summary>
        /// GetCloudWatchAlarmDetailsViewModelAsync - get 'CloudWatch Alarm Details ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetCloudWatchAlarmDetailsViewModelAsync(string resourceName, string applicationName);
        
        /// <summary>
        /// GetEventBridgeRuleDetailsViewModelAsync - get 'EventBridge Rule Details ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetEventBridgeRuleDetailsViewModelAsync(string resourceName, string applicationName);
        
        /// <summary>
        /// GetLambdaFunctionDetailsViewModelAsync - get 'Lambda Function Details ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetLambdaFunctionDetailsViewModelAsync(string resourceName, string applicationName);
        
        /// <summary>
        /// GetSNSTopicDetailsViewModelAsync - get 'SNS Topic Details ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetSNSTopicDetailsViewModelAsync(string resourceName, string applicationName);
        
        /// <summary>
        /// GetSQSDeadLetterQueueDetailsViewModelAsync - get 'SQS Dead-Letter Queue Details ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetSQSDeadLetterQueueDetailsViewModelAsync(string resourceName, string applicationName);
        
        /// <summary>
        /// GetSQSQueueDetailsViewModelAsync - get 'SQS Queue Details ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetSQSQueueDetailsViewModelAsync(string resourceName, string applicationName);
        
        /// <summary>
        /// GetCloudWatchAlarmHistoryViewModelAsync - get 'CloudWatch Alarm History ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetCloudWatchAlarmHistoryViewModelAsync(string resourceName, string applicationName, Gallerel.Agent.Aws.Templates.AdditionalParameters.CloudWatchAlarmHistoryPaginationParameters cloudwatchalarmhistorypaginationparameters);
        
        /// <summary>
        /// GetLambdaFunctionHistoryViewModelAsync - get 'Lambda Function History ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetLambdaFunctionHistoryViewModelAsync(string resourceName, string applicationName, Gallerel.Agent.Aws.Templates.AdditionalParameters.LambdaHistoryParameters lambdahistoryparameters);
        
        /// <summary>
        /// GetEventBridgeRuleEditViewModelAsync - get 'EventBridge Rule Edit ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetEventBridgeRuleEditViewModelAsync(string resourceName, string applicationName);
        
        /// <summary>
        /// GetLambdaFunctionEditViewModelAsync - get 'Lambda Function Edit ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetLambdaFunctionEditViewModelAsync(string resourceName, string applicationName);
        
        /// <summary>
        /// GetSNSTopicEditViewModelAsync - get 'SNS Topic Edit ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetSNSTopicEditViewModelAsync(string resourceName, string applicationName);
        
        /// <summary>
        /// GetSQSDeadLetterQueueEditViewModelAsync - get 'SQS Dead-Letter Queue Edit ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetSQSDeadLetterQueueEditViewModelAsync(string resourceName, string applicationName);
        
        /// <summary>
        /// GetSQSQueueEditViewModelAsync - get 'SQS Queue Edit ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetSQSQueueEditViewModelAsync(string resourceName, string applicationName);
        
        /// <summary>
        /// GetLambdaFunctionTriggerViewModelAsync - get 'Lambda Function Trigger ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetLambdaFunctionTriggerViewModelAsync(string resourceName, string applicationName);
        
        /// <summary>
        /// GetSNSTopicPublishViewModelAsync - get 'SNS Topic Publish ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetSNSTopicPublishViewModelAsync(string resourceName, string applicationName);
        
        /// <summary>
        /// GetSNSTopicSubscriptionsViewModelAsync - get 'SNS Topic Subscriptions ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetSNSTopicSubscriptionsViewModelAsync(string resourceName, string applicationName);
        
        /// <summary>
        /// GetSQSDeadLetterQueueMessagesViewModelAsync - get 'SQS Dead-Letter Queue Messages ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetSQSDeadLetterQueueMessagesViewModelAsync(string resourceName, string applicationName, Gallerel.Agent.Aws.Templates.AdditionalParameters.SqsMessagesPaginationParameters sqsmessagespaginationparameters);
        
        /// <summary>
        /// GetSQSQueueMessagesViewModelAsync - get 'SQS Queue Messages ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetSQSQueueMessagesViewModelAsync(string resourceName, string applicationName, Gallerel.Agent.Aws.Templates.AdditionalParameters.SqsQueueMessagesParameters sqsqueuemessagesparameters);
        
        /// <summary>
        /// GetSQSQueuePostViewModelAsync - get 'SQS Queue Post ViewModel'.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> GetSQSQueuePostViewModelAsync(string resourceName, string applicationName);
        #endregion

        /// <summary>
        /// The settings file
        /// </summary>
        protected string _settingsFile;
        #region Construct

        /// <summary>
        /// Initializes a new generated instance of the <see cref="ActionsControllerGenerated"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public ActionsControllerGenerated(Microsoft.Extensions.Logging.ILogger logger) : base(logger)
        {
            _settingsFile = "Settings.json";
        }

        #endregion
        #region Details

        /// <summary>
        /// GET Details
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("Details")]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> Details(System.String resourceName, System.String categoryName, System.String applicationName)
        {
            switch (categoryName)
            {
				case "AI Diagnostics":
                return await AIDiagnosticsDetails(resourceName, applicationName);
				case "AWS Account":
                return await AWSAccountDetails(resourceName, applicationName);
				case "CloudWatch Alarm":
                return await CloudWatchAlarmDetails(resourceName, applicationName);
				case "EventBridge Rule":
                return await EventBridgeRuleDetails(resourceName, applicationName);
				case "Lambda Function":
                return await LambdaFunctionDetails(resourceName, applicationName);
				case "SNS Topic":
                return await SNSTopicDetails(resourceName, applicationName);
				case "SQS Dead-Letter Queue":
                return await SQSDeadLetterQueueDetails(resourceName, applicationName);
				case "SQS Queue":
                return await SQSQueueDetails(resourceName, applicationName);
                default:
                throw new System.Exception($"Category '{categoryName}' not found");
            }
        }

        #endregion  // Details
        #region History

        /// <summary>
        /// GET History
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("History")]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> History(System.String resourceName, System.String categoryName, System.String applicationName, Gallerel.Agent.Aws.Templates.AdditionalParameters.CloudWatchAlarmHistoryPaginationParameters cloudwatchalarmhistorypaginationparameters, Gallerel.Agent.Aws.Templates.AdditionalParameters.LambdaHistoryParameters lambdahistoryparameters)
        {
            switch (categoryName)
            {
				case "CloudWatch Alarm":
                return await CloudWatchAlarmHistory(resourceName, applicationName, cloudwatchalarmhistorypaginationparameters);
				case "Lambda Function":
                return await LambdaFunctionHistory(resourceName, applicationName, lambdahistoryparameters);
                default:
                throw new System.Exception($"Category '{categoryName}' not found");
            }
        }

        #endregion  // History
        #region Edit

        /// <summary>
        /// GET Edit
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("Edit")]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> Edit(System.String resourceName, System.String categoryName, System.String applicationName)
        {
            switch (categoryName)
            {
				case "EventBridge Rule":
                return await EventBridgeRuleEdit(resourceName, applicationName);
				case "Lambda Function":
                return await LambdaFunctionEdit(resourceName, applicationName);
				case "SNS Topic":
                return await SNSTopicEdit(resourceName, applicationName);
				case "SQS Dead-Letter Queue":
                return await SQSDeadLetterQueueEdit(resourceName, applicationName);
				case "SQS Queue":
                return await SQSQueueEdit(resourceName, applicationName);
                default:
                throw new System.Exception($"Category '{categoryName}' not found");
            }
        }

        #endregion  // Edit
        #region Trigger

        /// <summary>
        /// GET Trigger
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("Trigger")]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> Trigger(System.String resourceName, System.String categoryName, System.String applicationName)
        {
            switch (categoryName)
            {
				case "Lambda Function":
                return await LambdaFunctionTrigger(resourceName, applicationName);
                default:
                throw new System.Exception($"Category '{categoryName}' not found");
            }
        }

        #endregion  // Trigger
        #region Publish

        /// <summary>
        /// GET Publish
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("Publish")]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> Publish(System.String resourceName, System.String categoryName, System.String applicationName)
        {
            switch (categoryName)
            {
				case "SNS Topic":
                return await SNSTopicPublish(resourceName, applicationName);
                default:
                throw new System.Exception($"Category '{categoryName}' not found");
            }
        }

        #endregion  // Publish
        #region Subscriptions

        /// <summary>
        /// GET Subscriptions
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("Subscriptions")]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> Subscriptions(System.String resourceName, System.String categoryName, System.String applicationName)
        {
            switch (categoryName)
            {
				case "SNS Topic":
                return await SNSTopicSubscriptions(resourceName, applicationName);
                default:
                throw new System.Exception($"Category '{categoryName}' not found");
            }
        }

        #endregion  // Subscriptions
        #region Messages

        /// <summary>
        /// GET Messages
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("Messages")]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> Messages(System.String resourceName, System.String categoryName, System.String applicationName, Gallerel.Agent.Aws.Templates.AdditionalParameters.SqsMessagesPaginationParameters sqsmessagespaginationparameters, Gallerel.Agent.Aws.Templates.AdditionalParameters.SqsQueueMessagesParameters sqsqueuemessagesparameters)
        {
            switch (categoryName)
            {
				case "SQS Dead-Letter Queue":
                return await SQSDeadLetterQueueMessages(resourceName, applicationName, sqsmessagespaginationparameters);
				case "SQS Queue":
                return await SQSQueueMessages(resourceName, applicationName, sqsqueuemessagesparameters);
                default:
                throw new System.Exception($"Category '{categoryName}' not found");
            }
        }

        #endregion  // Messages
        #region Post

        /// <summary>
        /// GET Post
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("Post")]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> Post(System.String resourceName, System.String categoryName, System.String applicationName)
        {
            switch (categoryName)
            {
				case "SQS Queue":
                return await SQSQueuePost(resourceName, applicationName);
                default:
                throw new System.Exception($"Category '{categoryName}' not found");
            }
        }

        #endregion  // Post

        /// <summary>
        /// POST Save
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("Save")]
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> Save([Microsoft.AspNetCore.Mvc.FromBody] Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            switch (data.CategoryName)
            {
				case "AI Diagnostics":
                return await SaveAIDiagnostics(data);
				case "AWS Account":
                return await SaveAWSAccount(data);
				case "CloudWatch Alarm":
                return await SaveCloudWatchAlarm(data);
				case "EventBridge Rule":
                return await SaveEventBridgeRule(data);
				case "Lambda Function":
                return await SaveLambdaFunction(data);
				case "SNS Topic":
                return await SaveSNSTopic(data);
				case "SQS Dead-Letter Queue":
                return await SaveSQSDeadLetterQueue(data);
				case "SQS Queue":
                return await SaveSQSQueue(data);
                default:
                throw new System.Exception($"Category '{data.CategoryName}' not found");
            }
        }
        
        
        #region Action Details Methods

        /// <summary>
        /// Gets the Generated AI Diagnostics details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> AIDiagnosticsDetails(string resourceName, string applicationName)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetAIDiagnosticsDetailsViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "AI Diagnostics_Details" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }

        /// <summary>
        /// Gets the Generated AWS Account details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> AWSAccountDetails(string resourceName, string applicationName)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetAWSAccountDetailsViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "AWS Account_Details" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }

        /// <summary>
        /// Gets the Generated CloudWatch Alarm details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> CloudWatchAlarmDetails(string resourceName, string applicationName)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetCloudWatchAlarmDetailsViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "#AwsThresholds" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }

        /// <summary>
        /// Gets the Generated EventBridge Rule details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> EventBridgeRuleDetails(string resourceName, string applicationName)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetEventBridgeRuleDetailsViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "EventBridge Rule_Details", "#AwsThresholds" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }

        /// <summary>
        /// Gets the Generated Lambda Function details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> LambdaFunctionDetails(string resourceName, string applicationName)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetLambdaFunctionDetailsViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "#AwsThresholds" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }

        /// <summary>
        /// Gets the Generated SNS Topic details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SNSTopicDetails(string resourceName, string applicationName)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetSNSTopicDetailsViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "SNS Topic_Details", "#AwsThresholds" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }

        /// <summary>
        /// Gets the Generated SQS Dead-Letter Queue details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SQSDeadLetterQueueDetails(string resourceName, string applicationName)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetSQSDeadLetterQueueDetailsViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "SQS Dead-Letter Queue_Details", "#AwsThresholds" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }

        /// <summary>
        /// Gets the Generated SQS Queue details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SQSQueueDetails(string resourceName, string applicationName)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetSQSQueueDetailsViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "#AwsThresholds" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }
        #endregion
        
        #region Action CloudWatch Alarm History Methods


        /// <summary>
        /// Gets the Generated CloudWatch Alarm History details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> CloudWatchAlarmHistory(string resourceName, string applicationName, Gallerel.Agent.Aws.Templates.AdditionalParameters.CloudWatchAlarmHistoryPaginationParameters cloudwatchalarmhistorypaginationparameters)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetCloudWatchAlarmHistoryViewModelAsync(resourceName, applicationName, cloudwatchalarmhistorypaginationparameters);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "CloudWatch Alarm_History" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }
        #endregion
        
        #region Action Lambda Function History Methods


        /// <summary>
        /// Gets the Generated Lambda Function History details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> LambdaFunctionHistory(string resourceName, string applicationName, Gallerel.Agent.Aws.Templates.AdditionalParameters.LambdaHistoryParameters lambdahistoryparameters)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetLambdaFunctionHistoryViewModelAsync(resourceName, applicationName, lambdahistoryparameters);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "Lambda Function_History", "#LambdaInvocations" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }
        #endregion
        
        #region Action EventBridge Rule Edit Methods


        /// <summary>
        /// Gets the Generated EventBridge Rule Edit details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> EventBridgeRuleEdit(string resourceName, string applicationName)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetEventBridgeRuleEditViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "#AwsEdit" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }
        #endregion
        
        #region Action Lambda Function Edit Methods


        /// <summary>
        /// Gets the Generated Lambda Function Edit details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> LambdaFunctionEdit(string resourceName, string applicationName)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetLambdaFunctionEditViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "#AwsEdit" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }
        #endregion
        
        #region Action SNS Topic Edit Methods


        /// <summary>
        /// Gets the Generated SNS Topic Edit details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SNSTopicEdit(string resourceName, string applicationName)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetSNSTopicEditViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "#AwsEdit" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }
        #endregion
        
        #region Action SQS Dead-Letter Queue Edit Methods


        /// <summary>
        /// Gets the Generated SQS Dead-Letter Queue Edit details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SQSDeadLetterQueueEdit(string resourceName, string applicationName)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetSQSDeadLetterQueueEditViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "#AwsEdit" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }
        #endregion
        
        #region Action SQS Queue Edit Methods


        /// <summary>
        /// Gets the Generated SQS Queue Edit details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SQSQueueEdit(string resourceName, string applicationName)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetSQSQueueEditViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "#AwsEdit" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }
        #endregion
        
        #region Action Lambda Function Trigger Methods


        /// <summary>
        /// Gets the Generated Lambda Function Trigger details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> LambdaFunctionTrigger(string resourceName, string applicationName)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetLambdaFunctionTriggerViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "Lambda Function_Trigger", "#LambdaInvocations" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }
        #endregion
        
        #region Action SNS Topic Publish Methods


        /// <summary>
        /// Gets the Generated SNS Topic Publish details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SNSTopicPublish(string resourceName, string applicationName)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetSNSTopicPublishViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "SNS Topic_Publish" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }
        #endregion
        
        #region Action SNS Topic Subscriptions Methods


        /// <summary>
        /// Gets the Generated SNS Topic Subscriptions details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SNSTopicSubscriptions(string resourceName, string applicationName)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetSNSTopicSubscriptionsViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "SNS Topic_Subscriptions" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }
        #endregion
        
        #region Action SQS Dead-Letter Queue Messages Methods


        /// <summary>
        /// Gets the Generated SQS Dead-Letter Queue Messages details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SQSDeadLetterQueueMessages(string resourceName, string applicationName, Gallerel.Agent.Aws.Templates.AdditionalParameters.SqsMessagesPaginationParameters sqsmessagespaginationparameters)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetSQSDeadLetterQueueMessagesViewModelAsync(resourceName, applicationName, sqsmessagespaginationparameters);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "SQS Dead-Letter Queue_Messages" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }
        #endregion
        
        #region Action SQS Queue Messages Methods


        /// <summary>
        /// Gets the Generated SQS Queue Messages details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SQSQueueMessages(string resourceName, string applicationName, Gallerel.Agent.Aws.Templates.AdditionalParameters.SqsQueueMessagesParameters sqsqueuemessagesparameters)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetSQSQueueMessagesViewModelAsync(resourceName, applicationName, sqsqueuemessagesparameters);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "SQS Queue_Messages" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }
        #endregion
        
        #region Action SQS Queue Post Methods


        /// <summary>
        /// Gets the Generated SQS Queue Post details.
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SQSQueuePost(string resourceName, string applicationName)
        {
            #region Get Response

            dynamic? responseContent;
            try
            {
                responseContent = await GetSQSQueuePostViewModelAsync(resourceName, applicationName);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            bool isEditable = false;

            #endregion  // Get Response

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new() { new() { Data = responseContent } },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "#AwsHeader", "SQS Queue_Post" }, isEditable),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }
        #endregion
        #region Save Actions

        /// <summary>
        /// Save Settings for AI Diagnostics
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveAIDiagnostics(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            #region Save Data

            dynamic? saveResult;
            try
            {
                saveResult = await SaveAIDiagnosticsAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            #endregion

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new List<Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto>([new() { Data = saveResult }]),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }


        /// <summary>
        /// Save Settings for AWS Account
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveAWSAccount(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            #region Save Data

            dynamic? saveResult;
            try
            {
                saveResult = await SaveAWSAccountAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            #endregion

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new List<Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto>([new() { Data = saveResult }]),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }


        /// <summary>
        /// Save Settings for CloudWatch Alarm
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveCloudWatchAlarm(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            #region Save Data

            dynamic? saveResult;
            try
            {
                saveResult = await SaveCloudWatchAlarmAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            #endregion

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new List<Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto>([new() { Data = saveResult }]),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }


        /// <summary>
        /// Save Settings for EventBridge Rule
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveEventBridgeRule(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            #region Save Data

            dynamic? saveResult;
            try
            {
                saveResult = await SaveEventBridgeRuleAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            #endregion

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new List<Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto>([new() { Data = saveResult }]),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }


        /// <summary>
        /// Save Settings for Lambda Function
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveLambdaFunction(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            #region Save Data

            dynamic? saveResult;
            try
            {
                saveResult = await SaveLambdaFunctionAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            #endregion

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new List<Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto>([new() { Data = saveResult }]),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }


        /// <summary>
        /// Save Settings for SNS Topic
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveSNSTopic(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            #region Save Data

            dynamic? saveResult;
            try
            {
                saveResult = await SaveSNSTopicAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            #endregion

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new List<Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto>([new() { Data = saveResult }]),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }


        /// <summary>
        /// Save Settings for SQS Dead-Letter Queue
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveSQSDeadLetterQueue(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            #region Save Data

            dynamic? saveResult;
            try
            {
                saveResult = await SaveSQSDeadLetterQueueAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            #endregion

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new List<Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto>([new() { Data = saveResult }]),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }


        /// <summary>
        /// Save Settings for SQS Queue
        /// </summary>
        async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.ActionResult<Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto>> SaveSQSQueue(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            #region Save Data

            dynamic? saveResult;
            try
            {
                saveResult = await SaveSQSQueueAsync(data);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

            #endregion

            var response = new Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new List<Gallerel.Libraries.Agent.Dtos.ApiCollection.ItemDto>([new() { Data = saveResult }]),
                    Href = new Uri(UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }

        #endregion
        /// <summary>
        /// List all Actions
        /// </summary>
        protected override IEnumerable<Gallerel.Libraries.Agent.Dtos.Mustache.ActionDto> GetActions(string categoryName = "")
        {
            Gallerel.Libraries.Agent.Dtos.Mustache.FieldDto resourceNameField = new()
            {
                Name = "resourceName",
                FieldType = Gallerel.Libraries.Agent.Dtos.Mustache.FieldTypeDto.ReadOnly,
                Description = "Name of the Resource"
            };
            Gallerel.Libraries.Agent.Dtos.Mustache.FieldDto categoryNameField = new()
            {
                Name = "categoryName",
                FieldType = Gallerel.Libraries.Agent.Dtos.Mustache.FieldTypeDto.ReadOnly,
                Description = "Name of the Category"
            };
            Gallerel.Libraries.Agent.Dtos.Mustache.FieldDto applicationNameField = new()
            {
                Name = "applicationName",
                FieldType = Gallerel.Libraries.Agent.Dtos.Mustache.FieldTypeDto.ReadOnly,
                Description = "Name of the Application"
            };

            List<Gallerel.Libraries.Agent.Dtos.Mustache.FieldDto> actionFields = new()
            {
                resourceNameField,
                categoryNameField,
                applicationNameField,
            };

            List<Gallerel.Libraries.Agent.Dtos.Mustache.ActionDto> actions = new();
            
            if (categoryName == "AI Diagnostics")
            {
            actions.Add(new()
            {
                ActionId = new Guid("db264719-a7d0-4fd6-884f-5af9fa61084f"),
                DisplayName = "Details",
                Name = "Details",
                Description = @"Read application diagnostic log files and use AI to detect warnings and errors.",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "AWS Account")
            {
            actions.Add(new()
            {
                ActionId = new Guid("a03b5215-ede1-4b6c-970f-7e36363d6c1d"),
                DisplayName = "Details",
                Name = "Details",
                Description = @"Display how the agent signs in to the AWS account and which regions it can reach",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "CloudWatch Alarm")
            {
            actions.Add(new()
            {
                ActionId = new Guid("e465e771-c8cc-4209-9de5-2af8a0a85c85"),
                DisplayName = "Details",
                Name = "Details",
                Description = @"Display Amazon CloudWatch alarm details and its state",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "CloudWatch Alarm")
            {
            actions.Add(new()
            {
                ActionId = new Guid("52f0c96d-d8fa-49fa-be5c-c75d7dc4e9ed"),
                DisplayName = "History",
                Name = "History",
                Description = @"Display the state changes, configuration updates and actions of the Amazon CloudWatch alarm",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "EventBridge Rule")
            {
            actions.Add(new()
            {
                ActionId = new Guid("5e03864e-fa60-4466-8350-af1d479aef48"),
                DisplayName = "Details",
                Name = "Details",
                Description = @"Display Amazon EventBridge rule details, its pattern or schedule and its targets",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "EventBridge Rule")
            {
            actions.Add(new()
            {
                ActionId = new Guid("0c264d3a-bdae-4215-9c75-e290b6619022"),
                DisplayName = "Edit",
                Name = "Edit",
                Description = @"Edit the monitoring thresholds of the Amazon EventBridge rule",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "Lambda Function")
            {
            actions.Add(new()
            {
                ActionId = new Guid("8f5f5a44-6dad-4923-81ee-b2b038d2f924"),
                DisplayName = "Details",
                Name = "Details",
                Description = @"Display AWS Lambda function details and thresholds",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "Lambda Function")
            {
            actions.Add(new()
            {
                ActionId = new Guid("258c7112-d0ed-4f71-8337-6fc8b6067ace"),
                DisplayName = "Edit",
                Name = "Edit",
                Description = @"Edit the monitoring thresholds of the AWS Lambda function",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "Lambda Function")
            {
            actions.Add(new()
            {
                ActionId = new Guid("82309f88-0322-4b38-acee-7aab7a7e3878"),
                DisplayName = "History",
                Name = "History",
                Description = @"Display invocations, errors and throttles of the AWS Lambda function over time, and the invocations triggered from Gallerel with their response",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "Lambda Function")
            {
            actions.Add(new()
            {
                ActionId = new Guid("63bb4834-87eb-4fe9-8ba7-01101ba32f08"),
                DisplayName = "Trigger",
                Name = "Trigger",
                Description = @"Invoke the AWS Lambda function with an event and see its response",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "SNS Topic")
            {
            actions.Add(new()
            {
                ActionId = new Guid("157380be-4197-47b4-83cd-f06cd58cec00"),
                DisplayName = "Details",
                Name = "Details",
                Description = @"Display Amazon SNS topic details and its subscriptions",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "SNS Topic")
            {
            actions.Add(new()
            {
                ActionId = new Guid("353c89c9-e4d5-4ec5-8ba5-496e60571442"),
                DisplayName = "Edit",
                Name = "Edit",
                Description = @"Edit the monitoring thresholds of the Amazon SNS topic",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "SNS Topic")
            {
            actions.Add(new()
            {
                ActionId = new Guid("d0010c74-24a7-4331-a356-381bf8a45b61"),
                DisplayName = "Publish",
                Name = "Publish",
                Description = @"Publish a message to the Amazon SNS topic",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "SNS Topic")
            {
            actions.Add(new()
            {
                ActionId = new Guid("8ae9fe7d-7990-4f0a-b1f1-ef5a4b354cb6"),
                DisplayName = "Subscriptions",
                Name = "Subscriptions",
                Description = @"Display the subscriptions of the Amazon SNS topic and the settings of each subscription",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "SQS Dead-Letter Queue")
            {
            actions.Add(new()
            {
                ActionId = new Guid("ab5eec0b-6b72-47d4-9a37-1bc041e6f322"),
                DisplayName = "Details",
                Name = "Details",
                Description = @"Display Amazon SQS dead-letter queue details, its source queues and redrive tasks",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "SQS Dead-Letter Queue")
            {
            actions.Add(new()
            {
                ActionId = new Guid("d3a32afd-f199-4a68-a561-efcf3a4261ef"),
                DisplayName = "Edit",
                Name = "Edit",
                Description = @"Edit the monitoring thresholds of the Amazon SQS dead-letter queue",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "SQS Dead-Letter Queue")
            {
            actions.Add(new()
            {
                ActionId = new Guid("57d60e56-8023-411a-a3db-4e71c284b44a"),
                DisplayName = "Messages",
                Name = "Messages",
                Description = @"Peek at the messages on the Amazon SQS dead-letter queue",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "SQS Queue")
            {
            actions.Add(new()
            {
                ActionId = new Guid("506557a8-2708-4f85-a1d8-8fe385c21854"),
                DisplayName = "Details",
                Name = "Details",
                Description = @"Display Amazon SQS queue details, current values and thresholds",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "SQS Queue")
            {
            actions.Add(new()
            {
                ActionId = new Guid("352ce8e8-b36c-4c38-a279-0d287f268b7c"),
                DisplayName = "Edit",
                Name = "Edit",
                Description = @"Edit the monitoring thresholds of the Amazon SQS queue",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "SQS Queue")
            {
            actions.Add(new()
            {
                ActionId = new Guid("8f6d82d0-79be-4839-9962-949be963662b"),
                DisplayName = "View Messages",
                Name = "Messages",
                Description = @"View the messages on the Amazon SQS queue that were sent in a date range",
                Method = "GET",
                Fields = actionFields
            });
            }
            if (categoryName == "SQS Queue")
            {
            actions.Add(new()
            {
                ActionId = new Guid("70aef4d3-4f12-4d81-8d48-ab5e49f631ca"),
                DisplayName = "Post",
                Name = "Post",
                Description = @"Send a message to the Amazon SQS queue",
                Method = "GET",
                Fields = actionFields
            });
            }

            return actions;
        }
    }
}
