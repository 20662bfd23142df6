/*
 * Keeps the stored form definitions of one module in line with the forms listed in a
 * FormRegistrationMessage. Handle loads the module's forms, and every stored group and item, into
 * lists once. It then walks the message form by form, first the groups and then the items,
 * matching each by case-insensitive name and either inserting or updating it. A commit follows
 * each insert before the new row's Id is read by its children. Values a user has changed
 * (IsUserChanged) keep their label, sort index and span. Items and forms that are missing from the
 * message are deleted, and the form service cache is cleared last.
 */
using Sysato.AspNetCore.IntegratedMessage;
using Sysato.Module.Sys.Api.Services;
using Sysato.Module.Sys.Domain;
using Moonlit.Data;
using Moonlit.DependencyInjection;
using Moonlit.Messaging;
using Moonlit.Utility;
using System.Text.Json;

namespace Sysato.Module.Sys.Api.MessageConsumers;

public class BuildFormMessageConsumer : IMessageConsumer<FormRegistrationMessage>, IScopedDependency
{
    private readonly ISysAppRepository<SysForm> _iFormRepo;
    private readonly ISysAppRepository<SysFormGroup> _iFormGroupRepo;
    private readonly ISysAppRepository<SysFormItem> _iFormItemRepo;
    private readonly SysFormService _sysFormService;
    private readonly IUnitOfWork _unitOfWork;

    public BuildFormMessageConsumer(ISysAppRepository<SysForm> iFormRepo, 
        ISysAppRepository<SysFormGroup> iFormGroupRepo, ISysAppRepository<SysFormItem> iFormItemRepo, SysFormService sysFormService, IUnitOfWork unitOfWork)
    {
        _iFormRepo = iFormRepo;
        _iFormGroupRepo = iFormGroupRepo;
        _iFormItemRepo = iFormItemRepo;
        _sysFormService = sysFormService;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(FormRegistrationMessage msg, CancellationToken cancellation)
    {
        // Only this module's forms are loaded, but groups and items are loaded for all forms; the
        // per-form lists below filter them by FormId in memory.
        var dbForms = _iFormRepo.GetQuery().Where(x => x.Module == msg.Module).ToList();
        
        var dbFormItemsAll = _iFormItemRepo.GetQuery().ToList();
        
        var dbFormGroupsAll = _iFormGroupRepo.GetQuery().ToList();
        
        foreach (var form in msg.Forms)
        {
            // Names match ignoring case, so "Orders" in the message updates a stored "orders"
            // rather than creating a second form.
            var dbForm = dbForms.FirstOrDefault(x => x.Name.EqualsIgnoreCase(form.Name));

            if (dbForm == null)
            {
                dbForm = new SysForm
                {
                    Name = form.Name,
                    Label = form.Label,
                    Module = msg.Module,
                    CreatedAt = DateTime.Now,
                    IsReadonly = form.IsReadonly
                };

                _iFormRepo.Add(dbForm);
                // The commit comes before dbForm.Id is used as FormId for groups and items below.
                // Adding the form to dbForms makes the removal pass at the end see it as present.
                await _unitOfWork.CommitAsync();

                dbForms.Add(dbForm);
            }
            else
            {
                // The message label replaces the stored label only while the form isn't marked as
                // user-changed. IsReadonly always follows the message.
                if (!dbForm.IsUserChanged)
                {
                    dbForm.Label = form.Label;
                }

                dbForm.IsReadonly = form.IsReadonly;

                await _unitOfWork.CommitAsync();
            }
            
            // These are this form's rows from the lists loaded at the start. New rows are appended
            // to them so that later lookups in the same pass find them.
            var dbFormItems = dbFormItemsAll.Where(x => x.FormId == dbForm.Id).ToList();
            
            var dbFormGroups = dbFormGroupsAll.Where(x => x.FormId == dbForm.Id).ToList();

            // FormGroup

            foreach (var formGroup in form.Groups.OrderBy(x => x.SortIndex))
            {
                // Groups are visited in SortIndex order. For an existing group only SortIndex is
                // refreshed, and only when the user hasn't changed it, so its label stays as
                // stored.
                var dbGroup = dbFormGroups.FirstOrDefault(x => x.Name.EqualsIgnoreCase(formGroup.Name));

                if (dbGroup == null)
                {
                    dbGroup = new SysFormGroup
                    {
                        FormId = dbForm.Id,
                        Name = formGroup.Name,
                        Label = formGroup.Label,
                        SortIndex = formGroup.SortIndex,
                    };

                    _iFormGroupRepo.Add(dbGroup);
                    
                    await _unitOfWork.CommitAsync();
                    
                    // The group goes into both lists: dbFormGroups lets the items below resolve it
                    // by name, and dbFormGroupsAll is what the form-removal pass reads.
                    dbFormGroupsAll.Add(dbGroup);
                    dbFormGroups.Add(dbGroup);
                }
                else
                {
                    if (!dbGroup.IsUserChanged)
                    {
                        dbGroup.SortIndex = formGroup.SortIndex;
                    }
                    
                    await _unitOfWork.CommitAsync();
                }
            }
            
            // FormItem

            var formItemSortIndex = 0;
            foreach (var formItem in form.Items)
            {
                // This is the item's position in the message, counted from 1, so the third item
                // gets 3. It becomes SortIndex for new items and for existing items without user
                // changes.
                formItemSortIndex++;

                // An item with no group is placed in the group named "default".
                var formItemGroup = formItem.Group ?? "default";
                
                var dbFormItem = dbFormItems.FirstOrDefault(x => x.Name.EqualsIgnoreCase(formItem.Name));

                if (dbFormItem == null)
                {
                    // JsonSerializer turns a null ControlParams into the text "null", while null
                    // ValidationRules are stored as the empty JSON array "[]".
                    dbFormItem = new SysFormItem
                    {
                        Name = formItem.Name,
                        Label = formItem.Label,
                        FormId = dbForm.Id,
                        ControlType = formItem.ControlType,
                        SortIndex = formItemSortIndex,
                        ControlParams = JsonSerializer.Serialize(formItem.ControlParams),
                        Required = formItem.Required,
                        IsCustom = formItem.IsCustom,
                        Editable = formItem.Editable,
                        Span = formItem.Span,
                        ValidationRules = formItem.ValidationRules == null ? "[]" : JsonSerializer.Serialize(formItem.ValidationRules),
                    };

                    // The group is looked up by name among this form's groups. If no group has
                    // that name, the one named "default" is used.
                    var formGroup = dbFormGroups.FirstOrDefault(x => x.Name.EqualsIgnoreCase(formItemGroup));

                    if (formGroup == null)
                    {
                        formGroup = dbFormGroups.FirstOrDefault(x => x.Name.EqualsIgnoreCase("default"));
                    }

                    dbFormItem.FormGroupId = formGroup.Id;

                    _iFormItemRepo.Add(dbFormItem);
                    
                    dbFormItems.Add(dbFormItem);
                    
                    await _unitOfWork.CommitAsync();
                }
                else
                {
                    // These five fields always follow the message, whatever the user has changed.
                    dbFormItem.ControlType = formItem.ControlType;
                    dbFormItem.Editable = formItem.Editable;
                    dbFormItem.ValidationRules = formItem.ValidationRules == null ? "[]" : JsonSerializer.Serialize(formItem.ValidationRules);
                    dbFormItem.IsCustom = formItem.IsCustom;
                    dbFormItem.ControlParams = JsonSerializer.Serialize(formItem.ControlParams);

                    // Required can only be switched on here: a message with Required false leaves
                    // a stored true in place.
                    if (formItem.Required)
                    {
                        dbFormItem.Required = true;
                    }

                    // A Span or SortIndex of 0 is treated as unset and filled from the message.
                    // For example, a stored SortIndex of 0 at message position 4 becomes 4.
                    if (dbFormItem.Span == 0)
                    {
                        dbFormItem.Span = formItem.Span;
                    }

                    if (dbFormItem.SortIndex == 0)
                    {
                        dbFormItem.SortIndex = formItemSortIndex;
                    }

                    var formGroup = dbFormGroups.FirstOrDefault(x => x.Name.EqualsIgnoreCase(formItemGroup));

                    if (formGroup == null)
                    {
                        formGroup = dbFormGroups.FirstOrDefault(x => x.Name.EqualsIgnoreCase("default"));
                    }

                    // The group is reassigned on every run, so an item moved to another group in
                    // the message moves here too.
                    dbFormItem.FormGroupId = formGroup.Id;

                    // Without user changes, label, span and position are overwritten, so the two
                    // zero checks above only matter for user-changed items.
                    if (!dbFormItem.IsUserChanged)
                    {
                        dbFormItem.Label = formItem.Label;
                        dbFormItem.Span = formItem.Span;
                        dbFormItem.SortIndex = formItemSortIndex;
                    }
                    
                    await _unitOfWork.CommitAsync();
                }
            }
            
            // 删除已在Api中不存在的字段
            foreach (var dbFormItem in dbFormItems) 
            {
                // An item is deleted when no item in the message carries its name. Items added in
                // this pass are in the message, so they stay. These deletes share the single
                // commit after the loop.
                if (form.Items.All(f => !f.Name.EqualsIgnoreCase(dbFormItem.Name)))
                {
                    _iFormItemRepo.Delete(dbFormItem);
                }
            }

            await _unitOfWork.CommitAsync();
        }
        
        // 删除已在Api中不存在的表单
        foreach (var dbForm in dbForms) 
        {
            // dbForms holds only this module's forms, so forms of other modules are never removed
            // here.
            if (msg.Forms.All(x => !x.Name.EqualsIgnoreCase(dbForm.Name)))
            {
                // A removed form's items and groups are deleted before the form itself, all in one
                // commit.
                var dbFormItems = dbFormItemsAll.Where(x => x.FormId == dbForm.Id).ToList();

                foreach (var x in dbFormItems)
                {
                    _iFormItemRepo.Delete(x);
                }

                var dbFormGroups = dbFormGroupsAll.Where(x => x.FormId == dbForm.Id).ToList();
                foreach (var x in dbFormGroups)
                {
                    _iFormGroupRepo.Delete(x);
                }
                
                _iFormRepo.Delete(dbForm);
                
                await _unitOfWork.CommitAsync();
            }
        }
        
        // This is called once, after every commit of the run.
        _sysFormService.ClearCache();
    }
}
