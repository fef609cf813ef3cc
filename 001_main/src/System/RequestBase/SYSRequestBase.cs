/*
 * Base class for request objects that run one operation against a server through an HTTP socket
 * component. Callers set the protected connection fields, then call Send, which runs
 * ProcessRequest: connect, run Execute or ExecuteAsync, then disconnect. Subclasses supply the
 * real work by overriding Execute, ExecuteAsync, Abort and ResponseSystemSetting. IsAsync chooses
 * whether Send waits for Execute and returns OperationResult, or returns Success straight away.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QtsHttp.Comm;

namespace QtsHttp.System.RequestBase
{
    public class SYSRequestBase : IRequestBase
    {
    
        protected QtsHttp.TransBridge.HttpSocketComponent QtsWebSocket;
        /// <summary>
        /// Each instance gets its own socket component, created before any derived constructor body
        /// runs.
        /// </summary>
        protected SYSRequestBase()
        {
           
            QtsWebSocket = new QtsHttp.TransBridge.HttpSocketComponent();

        }
        /// <summary>
        /// The base version does nothing and reports success, so subclasses that can be cancelled
        /// must override it.
        /// </summary>
        public virtual bool Abort()
        {
            return true;
        }

        /// <summary>
        /// 系統設定
        /// </summary>
        /// <returns></returns>
        public virtual SettingInfo ResponseSystemSetting()
        {
            // The base version returns a new SettingInfo with default values and contacts no
            // server.
            SettingInfo result = new SettingInfo();
            
          
            return result;
        }

        #region 通用資訊
       
        private string _sessionId;
        /// <summary>
        /// 账户连接的sessionId
        /// </summary>
        public string SYSSid { get { return _sessionId; } set { _sessionId = value; } }

        private bool _isSYSAdmin;
        /// <summary>
        /// 账户是否为管理员
        /// </summary>
        public bool IsSYSAdmin { get { return _isSYSAdmin; } set { _isSYSAdmin = value; } }
        /// <summary>
        /// 任务取消管理
        /// </summary>
        private CancellationTokenSource _Cancellation;

        /// <summary>
        /// Holds the caller's cancellation source; it is only stored here and never read by the
        /// base class.
        /// </summary>
        public CancellationTokenSource SYSCancellation
        {
            get { return _Cancellation; }
            set { _Cancellation = value; }
        }
        #endregion
        #region 协议实现


        /// <summary>
        /// Runs only when IsAsync is false, and Send awaits it. An override should store its
        /// outcome in OperationResult, because that value becomes Send's result.
        /// </summary>
        protected virtual async Task Execute()
        {

           
        }
        #endregion

        #region 保护字段
        /// <summary>
        /// 请求的操作类型
        /// </summary>
        protected QtsHttp.FileStationNasSystem.RequestCTX.QTSHTTPOperationSys Operation { get; set; }
        /// <summary>
        /// 是否以异步方式运行
        /// </summary>
        protected bool IsAsync { get; set; }
        /// <summary>
        /// 请求的主机名, 不能为空
        /// </summary>
        protected string HostName { get; set; }
        /// <summary>
        /// 请求的用户名
        /// </summary>
        protected string UserName { get; set; }
        /// <summary>
        /// 请求密码
        /// </summary>
        protected string Password { get; set; }
        /// <summary>
        /// 请求的端口号
        /// </summary>
        protected long PortNum { get; set; }
        /// <summary>
        /// 请求是否使用安全Socket
        /// </summary>
        protected bool IsSecureConn { get; set; }
        /// <summary>
        /// 请求参数
        /// </summary>
        protected Dictionary<string, string> RequestParam { get; set; }
        /// <summary>
        /// 请求参数
        /// </summary>
        protected Dictionary<string, ulong> RequestParam1 { get; set; }
        /// <summary>
        /// 请求Agent名称
        /// </summary>
        protected string RequestAgentName { get; set; }

        /// <summary>
        /// 网络超时时间 (ms)
        /// </summary>
        protected int TimeOutMilliseconds { get; set; }

        ///<summary>
        ///服务器端的参数信息
        ///</summary>
        protected SettingInfo GetSystemSettingInfo { get; set; }
        /// <summary>
        /// HTTP回调
        /// </summary>
        protected AsyncResponseCallback HttpSYSResponseCallback;
        /// <summary>
        /// 扩展使用的数据携带
        /// </summary>
        protected Object ExtData { get; set; }

        /// <summary>
        /// 操作返回结果
        /// </summary>
        protected APIResult OperationResult { get; set; }
       
        #endregion

        #region 私有字段
        /// <summary>
        /// Defaults to false, so ProcessRequest goes ahead unless the flag has been set.
        /// </summary>
        private bool _isExit { get; set; }
        #endregion

        #region 外部API

        /// <summary>
        /// 开始运行操作
        /// </summary>
        public async Task<APIResult> Send()
        {
            
            APIResult result = APIResult.Failure;
            

            // In async mode ProcessRequest is not awaited. It reaches no await on this path, so
            // ExecuteAsync and DisconnectServer still finish before Success is returned.
            if (IsAsync)
            {
                ProcessRequest();
                result = APIResult.Success;
            }
            else
            {
                await ProcessRequest();
                // Send returns whatever Execute left in OperationResult, not a value computed
                // here.
                result = OperationResult;
            }
            return result;
           
        }
        /// <summary>
        /// Called synchronously in async mode. Any background work it starts can outlive the
        /// disconnect that follows it.
        /// </summary>
        protected virtual void ExecuteAsync()
        {

        }
        #endregion

        #region 内部实现
        /// <summary>
        /// 处理请求
        /// </summary>
        private async Task ProcessRequest()
        {
            //尝试连接服务器

            if (!_isExit )
            {
                // ConnectServer always returns true here, so the branch below always runs.
                if (ConnectServer())
                {
                    if (IsAsync)
                    {
                         // Returns as soon as ExecuteAsync returns, since ExecuteAsync is void and
                         // cannot be awaited.
                         ExecuteAsync();
                    }
                    else
                       await Execute();
                           // The else covers only the await line, so the disconnect runs after
                           // both branches, in spite of the indentation.
                           DisconnectServer();
                }
              
            }
        }
        /// <summary>
        /// 连接服务器
        /// </summary>
        private bool ConnectServer()
        {
           
            // Always reports success, so no connection failure ever stops ProcessRequest.
            return true;
        }
        /// <summary>
        /// 断开服务器
        /// </summary>
        private bool DisconnectServer()
        {
            
            return true;
        }



      
      

        #endregion
    }
}
