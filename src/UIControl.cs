/*
 * Gathers DevExpress editors into a list and copies values between those editors and either a
 * DataRow or an object's public properties, matching each control to the column or property named
 * by its name after the first three characters. Editors are gathered with Add, which walks
 * containers and obeys a semicolon-separated key=value Tag (Bind, MustInput, NameCn) read by
 * SearchKeyValue. Add must run before the binding, required-input check, enabling and clearing
 * methods, which all walk editControlList. Grids, combo boxes, lookups and list boxes are filled
 * from the first table of a SQL query run through DataAccess.ExecuteSQL. Static helpers convert
 * editor values, set the read-only look and build the grey read-only color.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Reflection;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;

namespace Access
{
 public partial class UIControl: ArrayList
 {
  public UIControl()
  {
  }

  /// <summary>
  /// Chooses which way the BindControlAndRecord overloads copy values.
  /// </summary>
  public enum OperateDirection
  {
   RecordToControl, // 数据表（记录）到界面（绑定）
   ControlToRecord  // 界面（绑定）到数据表（记录）
  }
  #region  声明变量
  /// <summary>
  /// List that binding, clearing, enabling and CheckMustInput walk; AddControl appends to it before
  /// checking the base list, so an editor added twice appears twice here but once in the base list.
  /// </summary>
  private ArrayList editControlList=new ArrayList();
  #endregion

  #region 绑定列表控件
  /// <summary>
  /// Only the first table is used, and an empty result leaves the grid with no data source rather
  /// than an empty table.
  /// </summary>
  public void BindGrid(GridControl grd,DataSet dst)
  {
   //设置GridControl的数据源
   grd.DataSource=null;
   //检查是否有记录
   if(dst.Tables[0].Rows.Count>0)
   {
    grd.DataSource=dst.Tables[0];
   }           
  }
  #endregion

  #region 绑定命令列表控件
  /// <summary>
  /// Defaults to a blank first item.
  /// </summary>
  public void BindCommand(DevExpress.XtraEditors.ComboBox command,string strSQL)
  {
   BindCommand(command,strSQL,true);
  }
    
  public void BindCommand(DevExpress.XtraEditors.ComboBox command,string strSQL,bool AddBlankRow)
  {
   // Each call creates its own DataAccess and DataSet and reads only the first table.
   DataAccess DA=new DataAccess();
   DataSet dst=new DataSet();
   //取得数据
   DA.ExecuteSQL(strSQL,ref dst);
   // Clearing first keeps repeated calls from piling up items.
   command.Items.Clear();
   // The first column of each row becomes an item, after a blank first item when asked.
   if (AddBlankRow)
   {
    command.Items.Add(string.Empty);
   }
   foreach (DataRow row in dst.Tables[0].Rows)
   {
    // The first column's raw object becomes the item, so an empty result leaves only the blank
    // item, if one was asked for.
    command.Items.Add(row[0]);
   }
  }
  /// <summary>
  /// Returns the Key column of the focused row as a string, or "" when no data row is focused or
  /// any exception occurs.
  /// </summary>
  public string GetGridSeleteRowKey(GridView grd,string Key)
  {
   try
   {
    int rowHandle=grd.FocusedRowHandle;
    // A negative handle means no data row is focused.
    if (rowHandle < 0)
    {
     return "";
    }

    return grd.GetRowCellValue(rowHandle, Key).ToString();

   }
   catch(Exception)
   {
    return "";
    
   }
  }
  #endregion

  #region 绑定查找窗口
  public void BindLue(LookUpEdit lue,string strSQL,string DisplayMember,string ValueMember)
  {
   BindLue(lue,strSQL,DisplayMember,ValueMember,true);
  }

  public void BindLue(LookUpEdit lue,string strSQL,string DisplayMember,string ValueMember,bool AddBlankRow)
  {
   DataAccess DA=new DataAccess();
   DataSet dst=new DataSet();

   DA.ExecuteSQL(strSQL,ref dst);

   DataTable tbl=dst.Tables[0];
   //设置lue.DataSource为空，以覆盖之前的绑定
   lue.Properties.DataSource=null;
   if (AddBlankRow)
   {
    // NewRow leaves every column DBNull; inserting it at 0 puts the empty choice first, and
    // AcceptChanges marks it unchanged.
    DataRow row=tbl.NewRow();
    tbl.Rows.InsertAt(row,0);
    tbl.AcceptChanges();
   }
   //检查是否有记录
   if(tbl.Rows.Count>0)
   {
    // With a blank row the count is at least 1, so the lookup is bound even when the query returns
    // nothing.
    lue.Properties.DataSource=tbl;
    lue.Properties.DisplayMember=DisplayMember;
    lue.Properties.ValueMember=ValueMember;            
   }
  }
  #endregion

  #region 绑定listbox列表
  /// <summary>
  /// Like BindLue but with no blank row: an empty result leaves the list cleared and unbound.
  /// </summary>
  public void BindListBox(ListBoxControl lsb,string strSQL,string DisplayMember,string ValueMember)
  {
   DataAccess DA=new DataAccess();
   DataSet dst=new DataSet();
   //取得数据
   DA.ExecuteSQL(strSQL,ref dst);
   DataTable tbl=dst.Tables[0];
   lsb.Items.Clear();
   lsb.DataSource=null;
   //检查是否有记录
   if(tbl.Rows.Count>0)
   {
    lsb.DataSource=tbl;
    lsb.DisplayMember=DisplayMember;
    lsb.ValueMember=ValueMember;
   }     
  }
  #endregion

  #region 绑定listbox列表
  /// <summary>
  /// Same filling rule as BindListBox, for a checked list.
  /// </summary>
  public void BindCheckedListBoxControl(CheckedListBoxControl clb,string strSQL,string DisplayMember,string ValueMember)
  {
   DataAccess DA=new DataAccess();
   DataSet dst=new DataSet();
   //取得数据
   DA.ExecuteSQL(strSQL,ref dst);
   DataTable tbl=dst.Tables[0];
   clb.Items.Clear();
   clb.DataSource=null;
   //检查是否有记录
   if(tbl.Rows.Count>0)
   {
    clb.DataSource=tbl;
    clb.DisplayMember=DisplayMember;
    clb.ValueMember=ValueMember;
   }     
  }
  #endregion

  #region 绑定输入控件与数据记录（DataRow）
  public void BindControlToRecord(DataRow dataRow)
  {
   // With no flags, read-only, hidden and disabled editors are all written; the single-flag
   // overload below applies one value to all three.
   BindControlAndRecord(dataRow,OperateDirection.ControlToRecord);
  }

  public void BindControlToRecord(DataRow dataRow,bool bindReadOnly,bool bindInVisible,bool bindDisable)
  {
   BindControlAndRecord(dataRow,OperateDirection.ControlToRecord,bindReadOnly,bindInVisible,bindDisable);
  }

  public void BindControlToRecord(DataRow dataRow,bool bindReadControl)
  {
   BindControlAndRecord(dataRow,OperateDirection.ControlToRecord,bindReadControl,bindReadControl,bindReadControl);
  }

  public void BindRecordToControl(DataRow dataRow)
  {
   BindControlAndRecord(dataRow,OperateDirection.RecordToControl);
  }

  public void BindControlAndRecord(DataRow dataRow,OperateDirection operateDirection)
  {
   BindControlAndRecord(dataRow,operateDirection,true,true,true);
  }
  #endregion

  #region 绑定输入控件与数据对象

  public void BindControlToRecord(object obj)
  {
   BindControlAndRecord(obj,OperateDirection.ControlToRecord);
  }

  public void BindControlToRecord(object obj,bool bindReadOnly,bool bindInVisible,bool bindDisable)
  {
   BindControlAndRecord(obj,OperateDirection.ControlToRecord,bindReadOnly,bindInVisible,bindDisable);
  }

  public void BindControlToRecord(object obj,bool bindReadControl)
  {
   BindControlAndRecord(obj,OperateDirection.ControlToRecord,bindReadControl,bindReadControl,bindReadControl);
  }

  public void BindRecordToControl(object obj)
  {
   BindControlAndRecord(obj,OperateDirection.RecordToControl);
  }

  public void BindControlAndRecord(object obj,OperateDirection operateDirection)
  {
   BindControlAndRecord(obj,operateDirection,true,true,true);
  }

  /// <summary>
  /// A control named "txtName" maps to column "Name"; names of three characters or fewer, and names
  /// with no matching column, are skipped.
  /// </summary>
  public void BindControlAndRecord(DataRow dataRow,OperateDirection operateDirection,bool bindReadOnly,bool bindInVisible,bool bindDisable)
  {
   string fieldName;
   string controlName;
   Object field;
   foreach (Control c in editControlList)
   {
    controlName=c.Name;
    if (controlName.Length>3)
    {
     //将控件名，转换为记录属性名称
     fieldName=controlName.Substring(3);
     //判断对象是否存在该属性
     if (dataRow.Table.Columns.Contains(fieldName))
     {
      //数据表（记录）到界面（绑定）
      if (operateDirection==OperateDirection.RecordToControl)
      {
       // A LookUpEdit gets the value's string form, so DBNull becomes ""; other editors get the
       // raw value.
       if (c is LookUpEdit)
       {
        (c as LookUpEdit).EditValue=dataRow[fieldName].ToString();
       }
       else
       {
        (c as BaseEdit).EditValue=dataRow[fieldName];
       }
      }
      //界面（绑定）到数据表（记录）
      else if (operateDirection==OperateDirection.ControlToRecord)
      {
       // An editor is written only if each of its states is normal or allowed by its flag, e.g. a
       // read-only, visible, enabled editor with bindReadOnly false is skipped.
       BaseEdit be=c as BaseEdit;   
       field=be.EditValue;
       //检查控件为只读、可不可见、不可用状态时是否绑定数据
       if ((!be.Properties.ReadOnly || bindReadOnly) && ((be.Visible || bindInVisible) && (be.Enabled || bindDisable)))
       {
        //检查记录为空
        if (field==null)
        {
         // Null becomes DBNull so the column receives a database null.
         field=DBNull.Value;
        }
        //检查表达式是否为空
        if (field is string)
        {
         string str=field as string;
         // Spaces and NUL characters are trimmed, so " abc\0" stores "abc" and "   " stores
         // DBNull.
         field=str.Trim(' ','\0');
         if (field.ToString().Trim().Equals(string.Empty))
         {
          field=DBNull.Value;
         }            
        }

        //赋值給记录
        dataRow[fieldName]=field;
        //处理数值掩码的TextEdit
        if ((c is TextEdit) && ((c as TextEdit).Properties.Mask.MaskType==DevExpress.XtraEditors.Mask.MaskType.Numeric))
        {
         //检查表达式是否为空
         if (!field.Equals(DBNull.Value))
         {
          // The numeric-mask branch rewrites the value just stored as a decimal, keeping its sign.
          dataRow[fieldName]=Convert.ToDecimal(field);
         }                
        }
       }
      }
     }
    }               
   }
  }

  /// <summary>
  /// Object version: public instance properties are matched to control names without regard to
  /// case.
  /// </summary>
  public void BindControlAndRecord(object obj,OperateDirection operateDirection,bool bindReadOnly,bool bindInVisible,bool bindDisable)
  {
   string fieldName;
   string controlName;
   Object field;

   Type t=obj.GetType();
   PropertyInfo[] pis=t.GetProperties(BindingFlags.Public|BindingFlags.Instance);

   foreach (Control c in editControlList)
   {
    controlName=c.Name;
    if (controlName.Length>3)
    {
     //将控件名，转换为记录属性名称
     fieldName=controlName.Substring(3);
     //判断对象是否存在该属性
     foreach(PropertyInfo pi in pis)
     {
      // E.g. control "txtUserName" matches property "username".
      if (pi.Name.ToLower()==fieldName.ToLower())
      {
       //数据表（记录）到界面（绑定）
       if (operateDirection==OperateDirection.RecordToControl)
       {
        // A null property value is shown as an empty string, and every value, whatever its type,
        // is shown as a string in the editor.
        field=pi.GetValue(obj,null);
        if (c is LookUpEdit)
        {
         (c as LookUpEdit).EditValue=Convert.ToString(field);
        }
        else
        {
         (c as BaseEdit).EditValue=Convert.ToString(field);
        }
       }
       //界面（绑定）到数据表（记录）
       else if (operateDirection==OperateDirection.ControlToRecord)
       {
        // An editor holding null or a blank string leaves the property unchanged, since only
        // non-empty values reach SetValue.
        BaseEdit be=c as BaseEdit;   
        field=be.EditValue;
        //检查控件为只读、可不可见、不可用状态时是否绑定数据  
        if ((!be.Properties.ReadOnly || bindReadOnly) && ((be.Visible || bindInVisible) && (be.Enabled || bindDisable)))
        {
         //检查记录为空
         if (field==null)
         {
          field=DBNull.Value;
         }
         else if (field is string)
         {
          if (!field.ToString().Trim().Equals(string.Empty))
          {
           string str=field as string;
           field=str.Trim(' ','\0');
           if (!field.ToString().Trim().Equals(string.Empty))
           {
            // Strings are parsed by the property's exact type name; a nullable type such as int?
            // has a different name and receives the trimmed string, and bad text such as "abc" for
            // Int32 throws out of this method.
            if (pi.PropertyType.FullName=="System.DateTime")
            {
             field=DateTime.Parse(field.ToString());
            }
            if (pi.PropertyType.FullName=="System.Int16")
            {
             field=Int16.Parse(field.ToString());
            }
            if (pi.PropertyType.FullName=="System.Int32")
            {
             field=Int32.Parse(field.ToString());
            }
            if (pi.PropertyType.FullName=="System.Int64")
            {
             field=Int64.Parse(field.ToString());
            }
            if (pi.PropertyType.FullName=="System.Decimal")
            {
             field=Decimal.Parse(field.ToString());
            }
            if (pi.PropertyType.FullName=="System.Boolean")
            {
             field=Boolean.Parse(field.ToString());
            }

            pi.SetValue(obj,field,null);
           }
           //赋值給对象的属性
           pi.SetValue(obj,field,null);
          }
         }
         else
         {
          // Non-string values go through ToString and Parse, e.g. decimal 12 becomes "12" then
          // Int32 12, while 12.5 into an Int32 property throws.
          if (!field.ToString().Trim().Equals(string.Empty))
          {
           if (pi.PropertyType.FullName=="System.DateTime")
           {
            field=DateTime.Parse(field.ToString());
           }
           if (pi.PropertyType.FullName=="System.Int16")
           {
            field=Int16.Parse(field.ToString());
           }
           if (pi.PropertyType.FullName=="System.Int32")
           {
            field=Int32.Parse(field.ToString());
           }
           if (pi.PropertyType.FullName=="System.Int64")
           {
            field=Int64.Parse(field.ToString());
           }
           if (pi.PropertyType.FullName=="System.Decimal")
           {
            field=Decimal.Parse(field.ToString());
           }
           if (pi.PropertyType.FullName=="System.Boolean")
           {
            field=Boolean.Parse(field.ToString());
           }
           //赋值給对象的属性
           pi.SetValue(obj,field,null);
          }
         }

         //处理数值掩码的TextEdit
         if ((c is TextEdit) && ((c as TextEdit).Properties.Mask.MaskType==DevExpress.XtraEditors.Mask.MaskType.Numeric))
         {
          //检查表达式是否为空
          if (!field.Equals(DBNull.Value))
          {
           pi.SetValue(obj,field,null);
          }                
         }
        }
       }
      }
     }              
    }               
   }     
  }

  /// <summary>
  /// Always copies row values into the matching editors; with isCompareValue it first colors each
  /// one.
  /// </summary>
  public void BindControlAndRecord(DataRow dataRow,bool isCompareValue)
  {
   string fieldName;
   string controlName;
   foreach (Control c in editControlList)
   {
    controlName=c.Name;
    if (controlName.Length>3)
    {
     //将控件名，转换为记录属性名称
     fieldName=controlName.Substring(3);
     //判断对象是否存在该属性
     if (dataRow.Table.Columns.Contains(fieldName))
     {
      //数据表（记录）到界面（绑定）
      BaseEdit controlEditor=c as BaseEdit;    
      // object.Equals also compares types, so an editor holding int 5 against a decimal 5 column
      // turns red.
      if (isCompareValue)
      {
       // An editor whose value differs from the row is shown in red, and a matching one in black;
       // an empty editor (null EditValue) differs from every row value.
       if (!object.Equals(controlEditor.EditValue,dataRow[fieldName]))
       {
        controlEditor.Properties.Appearance.ForeColor=Color.Red;
       }
       else
       {
        controlEditor.Properties.Appearance.ForeColor=Color.Black;
       }
      }
      //保存修改过的值，新记录和修改记录时有必要
      controlEditor.EditValue=dataRow[fieldName];
     }               
    }               
   }
  }

  #endregion

  #region 设置编辑器的值
  /// <summary>
  /// Returns DBNull for null or whitespace-only values, and any other value unchanged and
  /// untrimmed, so " a " stays " a ".
  /// </summary>
  public static object SaveDevEditorValue(BaseEdit editor)
  {
   object fieldValue=editor.EditValue;
   if (fieldValue==null)
   {
    fieldValue=DBNull.Value;
   }
   else if (fieldValue.ToString().Trim().Equals(string.Empty))
   {
    fieldValue=DBNull.Value;
   }
   return fieldValue;
  }

  /// <summary>
  /// 设置编辑器的值
  /// </summary>
  /// <param name="s">要设置的值</param>
  /// <returns></returns>
  public static object SetDevEditorValue(string s)
  {
   //如果 null 设置为 ""
   if (s==null)
   {
    s="";        
   }
   // Any non-null string is returned as is.
   return s;
  }
  #endregion

  #region 设置编辑器为只读
  public static void SetDevEditorReadOnlyTrue(BaseEdit editor)
  {
   // Shorthand for making an editor read-only.
   SetDevEditorReadOnly(editor,true);
  }

  public static void SetDevEditorReadOnly(BaseEdit editor,bool isReadOnly)
  {
   //设置属性列表等其他属性
   editor.Properties.ReadOnly=isReadOnly;
   //设置不能得焦点,也即是要不能用Tab键导航到相应的控件上 
   editor.TabStop = !isReadOnly;           
   //检查控件类型，并作相应的处理；checkbox等这类控件不需要设置背景色
   if (!(editor is RadioGroup) && !(editor is CheckEdit))
   {
    // Only the first button is toggled; further buttons keep their state.
    if (editor is ButtonEdit)
    {
     if ((editor as ButtonEdit).Properties.Buttons.Count>0)
     {
      (editor as ButtonEdit).Properties.Buttons[0].Enabled=!isReadOnly;
     }
    }

    // Turning read-only off always resets to white, whatever color the editor had before;
    // RadioGroup and CheckEdit keep their colors but still get ReadOnly and TabStop.
    if (isReadOnly)
    {
     editor.BackColor = ReadOnlyBackColor;
    }
    else
    {
     editor.BackColor = Color.White;
    }
   }
  }

  #endregion

  #region 设置控件为不可用状态
  /// <summary>
  /// The instance overload below applies this to every entry in editControlList.
  /// </summary>
  public static void SetControlEnabled(Control c,bool enabled)
  {
   c.Enabled=enabled;
  }

  public void SetControlEnabled(bool enabled)
  {
   foreach (Control c in editControlList)
   {
    SetControlEnabled(c,enabled);
   }
  }
  #endregion

  #region 检查必须输入值的控件
  /// <summary>
  /// Builds the same grey on each call; SetDevEditorReadOnly uses it for read-only editors.
  /// </summary>
  public static Color ReadOnlyBackColor
  {
   get
   {
    return Color.FromArgb(200,200,200);
   }
  }

  /// <summary>
  /// Returns the first empty editor, in list order, whose Tag holds MustInput=true, after warning
  /// the user; returns null when none is found.
  /// </summary>
  public Control CheckMustInput()
  {
   //检查数据对象中的属性项
   foreach (Control c in editControlList)
   {
    //检查编辑控件值为空
    if (c.Text.Trim(' ','\0')==string.Empty)
    {
     //检查控件属性是否存在
     if (c.Tag==null)
     {
      continue;
     }
     //检查属性值是否存在
     string tagStr=c.Tag.ToString().Trim();
     if (tagStr==string.Empty)
     {
      continue;
     }
     //检查属性值是否必须输入 mustInput=true
     if (SearchKeyValue(tagStr,"MustInput")=="true")
     {
      //获取控件对应字段的中文名，用于对话框提示
      string nameCn=SearchKeyValue(tagStr,"NameCn");              
      //检查中文名是否存在
      if (nameCn==string.Empty)
      {
       // Without NameCn, "txtCode" is shown as "Code".
       nameCn=c.Name;
       if(nameCn.Length>3)
       {
        nameCn=nameCn.Substring(3);
       }
      }
      MessageBox.Show(nameCn+"必须输入!","提示",MessageBoxButtons.OK,MessageBoxIcon.Warning);

      return c;
     }
    }
   }
   return null;
  }

  /// <summary>
  /// 根据键名查询字符值
  /// </summary>
  /// <param name="keyValues"></param>
  /// <param name="searchKey"></param>
  /// <returns></returns>
  public static string SearchKeyValue(string keyValues,string searchKey)
  {
   //检查当数据为空时
   keyValues=keyValues.Trim().ToLower();
   // Both sides are lowercased, so keys match without regard to case and the returned value is
   // always lowercase.
   searchKey=searchKey.Trim().ToLower();
   if(keyValues==string.Empty)
   {
    return string.Empty;
   }
   // Whitespace around ';' stays in the key, so in "a=1; bind=false" the key " bind" does not
   // match "bind".
   string[] keyValueList=keyValues.Split(';');
   int index;
   string keyValue;
   foreach(string str in keyValueList)
   {
    // Only the first '=' splits, so a value may itself contain '='.
    index=str.IndexOf("=");
    //检查是否是键值格式
    if ((index<=0) || (index==str.Length-1))
    {
     continue;
    }
    keyValue=str.Substring(0,index);
    if(keyValue==searchKey)
    {
     // The first matching entry wins.
     return str.Substring(index+1);
    }
   }
   return string.Empty;
  }

  #endregion

  #region Add Control 
  /// <summary>
  /// 添加控件
  /// </summary>
  /// <param name="controls"></param>
  public void Add(params Control[] controls)
  {
   // The params form ignores the Bind flag; a single control resolves to Add(Control), which
   // honors it.
   foreach (Control c in controls)
   {
    AddControl(c,true);
   }
  }

  /// <summary>
  /// 添加控件 
  /// </summary>
  /// <param name="c"></param>
  public void Add(Control c)
  {
   AddControl(c,false);
  }

  /// <summary>
  /// 添加控件
  /// </summary>
  /// <param name="c"></param>
  /// <param name="ignoreBindFlag"></param>
  public void Add(Control c,bool ignoreBindFlag)
  {
   AddControl(c,ignoreBindFlag);
  }

  /// <summary>
  /// 添加控件
  /// </summary>
  /// <param name="controls"></param>
  public void Add(UIControl controls)
  {
   // Entries are merged without duplicates into the base list and editControlList, so merged
   // editors take part in binding.
   foreach (object o in controls)
   {
    // Controls already in the base list are skipped, so duplicates are not added to either list.
    if (!Contains(o))
    {
     base.Add(o);
     editControlList.Add(o);
    }
   }
  }
  /// <summary>
  /// 真正添加控件
  /// </summary>
  /// <param name="c"></param>
  /// <param name="ignoreBindFlag"></param>
  private void AddControl(Control c,bool ignoreBindFlag)
  {
   // A container whose Tag gives Bind=false is skipped together with all its children.
   if (!(IsBindControl(c) || ignoreBindFlag))
   {
    return;
   }
   //检查控件
   if (c is Label)
   {
    // Labels are never added.
    return; 
   }
   if (c is BaseEdit)
   {
    // Editors are taken before any container test, so an editor's own child controls are never
    // walked.
    editControlList.Add(c);
    //添加控件
    if (!base.Contains(c))
    {
     base.Add(c);
    }           
   }
   //添加容器中的控件
   else if ((c is GroupControl) ||(c is GroupBox) ||(c is DevExpress.XtraTab.XtraTabControl) || (c is DevExpress.XtraTab.XtraTabPage) || (c is Form) || c.HasChildren)
   {
    // Any control with children is walked recursively, so the named container types matter only
    // when they have none.
    foreach(Control ctl in c.Controls)
    {
     AddControl(ctl,ignoreBindFlag);
    }
   }
  }
  /// <summary>
  /// 检查控件是否需要绑定
  /// </summary>
  /// <param name="c"></param>
  /// <returns></returns>
  private bool IsBindControl(Control c)
  {
   //是否需绑定属性的检查
   if (c.Tag==null)
   {
    // A missing or empty Tag means bind.
    return true;
   }
   if (c.Tag.Equals(string.Empty))
   {
    return true;
   }
   // Bind=true or no Bind key means bind; any other value, including "false", means skip.
   if(SearchKeyValue(c.Tag.ToString(),"Bind")=="true")
   {
    return true;
   }
   else if (SearchKeyValue(c.Tag.ToString(),"Bind")==string.Empty)
   {
    return true;
   }
   else if (SearchKeyValue(c.Tag.ToString(),"Bind")=="false")
   {
    return false;
   }
   return false;
  }
  #endregion

  #region 采用递归设置控件值为空
  public void SetControlValueEmpty()
  {
   SetControlValueEmpty(null);
  }

  /// <summary>
  /// With a parent, the editors among its controls are emptied and its containers walked;
  /// with null, the editors this UIControl holds are emptied.
  /// </summary>
  public void SetControlValueEmpty(Control parentControl)
  {
   // A parent yields a snapshot of its direct children; null yields null, which selects
   // editControlList.
   ArrayList controls=ControlsToArrayList(parentControl);
   if (controls==null)
   {
    controls=editControlList;
   }
   foreach (Control c in controls)
   {
    // Editors are set to null rather than DBNull or "".
    if (c is BaseEdit)
    {
     (c as BaseEdit).EditValue=null;
    }
    else if (c.HasChildren)
    {
     SetControlValueEmpty(c);
    }
   }
  }

  /// <summary>
  /// Copies the direct child controls into a new list; null means no parent was given.
  /// </summary>
  private ArrayList ControlsToArrayList(Control parentControl)
  {
   if (parentControl==null)
   {
    return null;
   }

   ArrayList childControls=new ArrayList();

   foreach(Control cItem in parentControl.Controls)
   {
    childControls.Add(cItem);
   }

   return childControls;
  }

  #endregion
 }
}
