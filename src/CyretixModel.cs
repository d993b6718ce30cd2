/*
 * Defines models that exchange string messages with variable parameters, and a manager that relays
 * those messages. A model raises OnModelMsg to send; CyretixModelManager subscribes to each model
 * it adds. A raised message then reaches ProcessMsg of every other registered model, and the
 * combined result goes back to the sender. AddService sends INIT at registration, and FreeService
 * sends FREE, unsubscribes each model and clears the list. CyretixModelExam is a sample model that
 * accepts any message and logs those other than INIT and FREE.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace TaldeRio
{
    //  模型调用函数
    //  调用成功返回true，失败返回false
    public delegate bool OnModelMsgDelegate(IModel objModel, string sMsgType, params object[] aMsgParam);

    //  模型接口定义--------------------------------------------------------------
    public interface IModel
    {
        event OnModelMsgDelegate OnModelMsg;

        bool ProcessMsg(string sMsgType, params object[] aMsgParam);
    }

    //  示例模型
    public class CyretixModelExam : IModel
    {
        //  初始化实例
        public static CyretixModelExam Instance 
        { get {
            // Created on first read; the public constructor still allows other, separate
            // instances.
            if (mInstance == null) mInstance = new CyretixModelExam();
            return mInstance;
        } }

        private OnModelMsgDelegate mOnModelMsg = null;
        public event OnModelMsgDelegate OnModelMsg
        {
            // Subscribes without a lock. The combined delegate is stored only if the field still
            // holds the value it was built from; otherwise the loop retries with the newer value,
            // so concurrent adds are not lost.
            add
            {
                OnModelMsgDelegate mSeen = mOnModelMsg;
                OnModelMsgDelegate mExpected;
                do
                {
                    mExpected = mSeen;
                    OnModelMsgDelegate mNew = (OnModelMsgDelegate)Delegate.Combine(mExpected, value);
                    mSeen = System.Threading.Interlocked.CompareExchange<OnModelMsgDelegate>(ref mOnModelMsg, mNew, mExpected);
                } while (mSeen != mExpected);
            }
            // Uses the same retry loop as add; removing a handler that is not subscribed leaves
            // the field unchanged.
            remove
            {
                OnModelMsgDelegate mSeen = mOnModelMsg;
                OnModelMsgDelegate mExpected;
                do
                {
                    mExpected = mSeen;
                    OnModelMsgDelegate mNew = (OnModelMsgDelegate)Delegate.Remove(mExpected, value);
                    mSeen = System.Threading.Interlocked.CompareExchange<OnModelMsgDelegate>(ref mOnModelMsg, mNew, mExpected);
                } while (mSeen != mExpected);
            }
        }

        //  触发消息
        public bool SendMsg(string sMsgType, params object[] aEventParam)
        {
            // With no subscriber nothing is delivered and false is returned; the handlers' own
            // results are not returned. The field is read once, so a concurrent remove cannot
            // leave it null between the test and the call.
            OnModelMsgDelegate mHandler = mOnModelMsg;
            if (mHandler == null) return false;
            mHandler(this, sMsgType, aEventParam);
            return true;
        }

        //  IModel接口实现--------------------------------------------------------
        //  消息处理
        //
        //  sMsgType：      消息类型     
        //  aMsgParam：     消息参数数组
        //  处理成功返回true, 未处理或处理失败返回false
        public bool ProcessMsg(string sMsgType, params object[] aMsgParam)
        {
            // INIT and FREE are accepted without logging; every message type returns true.
            if (sMsgType == "INIT") return true;    // 初始化
            if (sMsgType == "FREE") return true;    // 清理

            Debug.WriteLine(this.GetType().FullName + " : " + sMsgType);
            return true;
        }

        // 实现
        private static CyretixModelExam mInstance = null;

        // 构造函数
        public CyretixModelExam()
        {
        }
    }

    //  ==========================================================================
    //  模型管理
    class CyretixModelManager
    {
        /// <summary>
        /// Models in registration order, with no duplicate check: a model added twice appears twice
        /// and is called twice for each message from another model.
        /// </summary>
        List<IModel> mModel = new List<IModel>();

        // 构造函数
        public CyretixModelManager()
        {
        }

        //  析构函数
        ~CyretixModelManager()
        {
        }

        // 对外接口函数实现----------------------------------------
        //   添加服务
        public void AddService(IModel model)
        {
            // The model is subscribed and listed before INIT, so a message it raises while
            // handling INIT already reaches the other registered models.
            model.OnModelMsg += ModelMsgProcess;
            mModel.Add(model);
            model.ProcessMsg("INIT");
        }

        // 退出服务
        public void FreeService()
        {
            foreach (IModel model in mModel)
            {
                model.ProcessMsg("FREE");
                // Each model gets FREE while it is still subscribed, so a message it raises then
                // is still relayed to every listed model, including those already freed.
                model.OnModelMsg -= ModelMsgProcess;
            }
            mModel.Clear();
        }

        // 交易接口处理
        public bool ModelMsgProcess(IModel objModel, string sMsgType, params object[] aMsgParam)
        {
            bool bRet = true;
            foreach (IModel model in mModel)
            {
                // The sender is skipped: with models A, B and C, a message raised by B reaches A
                // and then C.
                if (model.Equals(objModel)) continue;
                // Every other model is called; false is returned if any of them answered false.
                bRet &= model.ProcessMsg(sMsgType, aMsgParam);
            }
            // With no other model registered the loop does nothing and the result is true.
            return bRet;
        }
    }
}
