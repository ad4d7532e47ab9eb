/*
 * Defines the actions that can be permission-checked for work orders, tasks, services and
 * knowledge-base items, one enum each. Every member carries a Chinese display label through
 * AttachDataAttribute keyed by functionAttribute.Text. PermissionOption separates visibility from
 * write access. No member has an explicit value, so each gets its zero-based position, and
 * inserting or reordering members changes the numbers of every member after it.
 */
using System.Web;
using System.Net.Mail;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

using SPCommon;
using CodeArt.SharePoint.CamlQuery;
using Common.Attributes;

namespace SPCommon.Permission
{
    /// <summary>
    /// Work-order actions: creating from a relation, the basic-info section, save, cancel, adding
    /// and removing assignees, the start, finish and close steps, and log and attachment handling;
    /// NewWorkOrder is 0 and ViewAttachment is 12.
    /// </summary>
    public enum FunctionWorkOrder
    {
        [AttachDataAttribute(functionAttribute.Text, "通过关联关系新建工单")]
        NewWorkOrder,
        [AttachDataAttribute(functionAttribute.Text, "工单基本信息")]
        BasicInfo,
        [AttachDataAttribute(functionAttribute.Text, "保存")]
        Save,
        [AttachDataAttribute(functionAttribute.Text, "取消工单")]
        Cancel,
        [AttachDataAttribute(functionAttribute.Text, "新增人员分派")]
        NewAssignment,
        [AttachDataAttribute(functionAttribute.Text, "删除人员分派")]
        DeleteAssignment,
        [AttachDataAttribute(functionAttribute.Text, "开始处理")]
        Inprocess,
        [AttachDataAttribute(functionAttribute.Text, "完成工单")]
        Finish,
        [AttachDataAttribute(functionAttribute.Text, "关闭工单")]
        Close,
        [AttachDataAttribute(functionAttribute.Text, "日志附件上传")]
        UploadAttachment,
        [AttachDataAttribute(functionAttribute.Text, "提交日志")]
        NewLog,
        [AttachDataAttribute(functionAttribute.Text, "删除日志附件")]
        DeleteAttachment,
        [AttachDataAttribute(functionAttribute.Text, "查看日志附件")]
        ViewAttachment,
    }

    /// <summary>
    /// Task actions run from New (0) to Cancel (10); the label of Attachment covers deleting
    /// attachments uploaded by other people, not attachments in general.
    /// </summary>
    public enum FunctionTask
    {
        [AttachDataAttribute(functionAttribute.Text, "新建")]
        New,
        [AttachDataAttribute(functionAttribute.Text, "修改")]
        Edit,
        [AttachDataAttribute(functionAttribute.Text, "人员分派")]
        Assignment,
        [AttachDataAttribute(functionAttribute.Text, "填写日志")]
        Log,
        [AttachDataAttribute(functionAttribute.Text, "删除别人上传的附件")]
        Attachment,
        [AttachDataAttribute(functionAttribute.Text, "创建关联关系")]
        Relation,
        [AttachDataAttribute(functionAttribute.Text, "完成关注")]
        FinishAttention,
        [AttachDataAttribute(functionAttribute.Text, "开始处理")]
        Inprocess,
        [AttachDataAttribute(functionAttribute.Text, "完成任务")]
        Finish,
        [AttachDataAttribute(functionAttribute.Text, "暂缓")]
        Suspend,
        [AttachDataAttribute(functionAttribute.Text, "取消任务")]
        Cancel,
    }

    /// <summary>
    /// Service actions, from BasicInfo (0) to RelationList (22), cover assignment, approval, the
    /// status steps, logs, attachments and relations. Names shared across enums do not share
    /// values: Save is 2 in FunctionWorkOrder but 1 here, and Inprocess is 6 there but 7 here, so
    /// numbers from different enums cannot be compared.
    /// </summary>
    public enum FunctionService
    {
        [AttachDataAttribute(functionAttribute.Text, "服务基本信息")]
        BasicInfo,
        [AttachDataAttribute(functionAttribute.Text, "保存")]
        Save,
        [AttachDataAttribute(functionAttribute.Text, "新增人员分派")]
        NewAssignment,
        [AttachDataAttribute(functionAttribute.Text, "删除人员分派")]
        DeleteAssignment,
        [AttachDataAttribute(functionAttribute.Text, "修改创建人信息")]
        EditCreatorInfo,
        [AttachDataAttribute(functionAttribute.Text, "提交审批")]
        SubmitApprove,
        [AttachDataAttribute(functionAttribute.Text, "计划中")]
        Inplan,
        [AttachDataAttribute(functionAttribute.Text, "处理中")]
        Inprocess,
        [AttachDataAttribute(functionAttribute.Text, "等待更多信息")]
        WaitMore,
        [AttachDataAttribute(functionAttribute.Text, "完成服务")]
        FinishService,
        [AttachDataAttribute(functionAttribute.Text, "拒绝服务")]
        RefuseService,
        [AttachDataAttribute(functionAttribute.Text, "取消服务")]
        CancelService,
        [AttachDataAttribute(functionAttribute.Text, "完成关注")]
        FinishAttention,
        [AttachDataAttribute(functionAttribute.Text, "重新打开")]
        Reopen,
        [AttachDataAttribute(functionAttribute.Text, "关闭服务")]
        Close,
        [AttachDataAttribute(functionAttribute.Text, "日志附件上传")]
        UploadAttachment,
        [AttachDataAttribute(functionAttribute.Text, "提交日志")]
        NewLog,
        [AttachDataAttribute(functionAttribute.Text, "删除日志附件")]
        DeleteAttachment,
        [AttachDataAttribute(functionAttribute.Text, "查看日志附件")]
        ViewAttachment,
        [AttachDataAttribute(functionAttribute.Text, "新建关联关系")]
        NewRelation,
        [AttachDataAttribute(functionAttribute.Text, "查找关联关系")]
        FindRelation,
        [AttachDataAttribute(functionAttribute.Text, "取消关联")]
        CancelRelation,
        [AttachDataAttribute(functionAttribute.Text, "关联关系列表")]
        RelationList,
 
    }

    /// <summary>
    /// Knowledge-base actions: save and cancel, the review steps (submit, pass, fail, review
    /// label), publishing, comment label, editing and improvement requests, subscription, and the
    /// request, reject, allow and deny steps for dropping an item; Save is 0 and DropDisAllow is
    /// 16.
    /// </summary>
    public enum FunctionKB
    {
        [AttachDataAttribute(functionAttribute.Text, "保存")]
        Save,
        [AttachDataAttribute(functionAttribute.Text, "取消")]
        Cancel,

        [AttachDataAttribute(functionAttribute.Text, "提交审核")]
        SubmitCheck,
        [AttachDataAttribute(functionAttribute.Text, "审核通过")]
        CheckPass,
        [AttachDataAttribute(functionAttribute.Text, "审核不通过")]
        CheckPassFailed,
        [AttachDataAttribute(functionAttribute.Text, "审核标签")]
        CheckLabel,
        [AttachDataAttribute(functionAttribute.Text, "发布")]
        Publish,
        [AttachDataAttribute(functionAttribute.Text, "评论标签")]
        CommentLabel,
        [AttachDataAttribute(functionAttribute.Text, "修改")]
        Mofidy,
        [AttachDataAttribute(functionAttribute.Text, "需改进")]
        NeedModify,
        [AttachDataAttribute(functionAttribute.Text, "建议废弃")]
        DropSuggestion,
        [AttachDataAttribute(functionAttribute.Text, "订阅")]
        Subscription,
        [AttachDataAttribute(functionAttribute.Text, "取消订阅")]
        CancelSubscription,
        [AttachDataAttribute(functionAttribute.Text, "申请废弃")]
        DropRequest,
        [AttachDataAttribute(functionAttribute.Text, "拒绝请求")]
        RejectRequest,
        [AttachDataAttribute(functionAttribute.Text, "同意废弃")]
        DropAllow,
        [AttachDataAttribute(functionAttribute.Text, "不同意废弃")]
        DropDisAllow,

    }

    /// <summary>
    /// Two access levels: Visiblable is 0 and Writeable is 1.
    /// </summary>
    public enum PermissionOption
    {
        Visiblable,
        Writeable,
    }

    /// <summary>
    /// Text (0) is the only key, and it is the one every label above uses.
    /// </summary>
    public enum functionAttribute
    {
        Text,
    }
}
