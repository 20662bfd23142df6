-- Schema of the sys module (MySQL/MariaDB, snake-case names as SysDbContext maps them) and the
-- seed that sign-in needs. Safe to load again: tables are created if missing, seed rows inserted
-- if missing.


CREATE TABLE IF NOT EXISTS `cap_message` (
    `id` bigint NOT NULL AUTO_INCREMENT,
    `name` longtext NULL,
    `content` longtext NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_action` (
    `id` bigint NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_area` (
    `id` bigint NOT NULL,
    `city_id` bigint NOT NULL,
    `name` longtext NULL,
    `status` int NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_banner` (
    `id` bigint NOT NULL,
    `label` longtext NULL,
    `image_url` longtext NULL,
    `desc` longtext NULL,
    `sort_index` longtext NULL,
    `banner_scope` int NOT NULL,
    `href` longtext NULL,
    `href_type` int NULL,
    `status` int NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_city` (
    `id` bigint NOT NULL,
    `province_id` bigint NOT NULL,
    `code` longtext NULL,
    `name` longtext NULL,
    `pin_yin` longtext NULL,
    `status` int NOT NULL,
    `usage_scope` longtext NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_currency` (
    `id` bigint NOT NULL,
    `name` longtext NULL,
    `code` longtext NULL,
    `sort_index` int NULL,
    `status` int NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_dict` (
    `id` bigint NOT NULL,
    `label` longtext NULL,
    `code` longtext NULL,
    `module` longtext NULL,
    `is_system` tinyint(1) NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_dict_item` (
    `id` bigint NOT NULL,
    `dict_id` bigint NOT NULL,
    `dict_code` longtext NULL,
    `module` longtext NULL,
    `value` longtext NULL,
    `label` longtext NULL,
    `image` longtext NULL,
    `tag_style` longtext NULL,
    `sort_index` int NULL,
    `status` int NOT NULL,
    `is_user_changed` tinyint(1) NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_domain` (
    `id` bigint NOT NULL,
    `name` longtext NULL,
    `module` longtext NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_domain_field` (
    `id` bigint NOT NULL,
    `domain_id` bigint NOT NULL,
    `domain` longtext NULL,
    `name` longtext NULL,
    `module` longtext NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_email_account` (
    `id` bigint NOT NULL,
    `email_address` longtext NULL,
    `display_name` longtext NULL,
    `smtp_server` longtext NULL,
    `smtp_port` int NULL,
    `smtp_ssl` tinyint(1) NULL,
    `user_name` longtext NULL,
    `password` longtext NULL,
    `status` int NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_email_send_record` (
    `id` bigint NOT NULL,
    `email_account_id` bigint NULL,
    `from` longtext NULL,
    `subject` longtext NULL,
    `body` longtext NULL,
    `is_html` tinyint(1) NULL,
    `to` longtext NULL,
    `cc` longtext NULL,
    `bcc` longtext NULL,
    `reply_to` longtext NULL,
    `status` int NULL,
    `error` longtext NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_file` (
    `id` bigint NOT NULL,
    `file_group_id` bigint NOT NULL,
    `type` int NOT NULL,
    `name` longtext NULL,
    `url` longtext NULL,
    `bucket` longtext NULL,
    `ext` longtext NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_file_group` (
    `id` bigint NOT NULL,
    `name` longtext NULL,
    `sort_index` bigint NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_form` (
    `id` bigint NOT NULL,
    `name` longtext NULL,
    `label` longtext NULL,
    `module` longtext NULL,
    `is_readonly` tinyint(1) NOT NULL,
    `is_user_changed` tinyint(1) NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_form_group` (
    `id` bigint NOT NULL,
    `form_id` bigint NOT NULL,
    `name` longtext NULL,
    `label` longtext NULL,
    `sort_index` int NOT NULL,
    `is_user_changed` tinyint(1) NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_form_item` (
    `id` bigint NOT NULL,
    `form_id` bigint NOT NULL,
    `form_group_id` bigint NOT NULL,
    `name` longtext NULL,
    `label` longtext NULL,
    `control_type` longtext NULL,
    `control_params` longtext NULL,
    `validation_rules` longtext NULL,
    `required` tinyint(1) NOT NULL,
    `is_custom` tinyint(1) NOT NULL,
    `editable` tinyint(1) NOT NULL,
    `span` int NOT NULL,
    `sort_index` int NOT NULL,
    `is_user_changed` tinyint(1) NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_menu` (
    `id` bigint NOT NULL,
    `name` longtext NULL,
    `title` longtext NULL,
    `icon` longtext NULL,
    `sort_index` int NULL,
    `is_frame` tinyint(1) NOT NULL,
    `component` longtext NULL,
    `perms` longtext NULL,
    `status` int NOT NULL,
    `query` longtext NULL,
    `remark` longtext NULL,
    `type` int NOT NULL,
    `path` longtext NULL,
    `parent_name` longtext NULL,
    `parent_id` bigint NULL,
    `is_system` tinyint(1) NOT NULL,
    `module` longtext NULL,
    `is_hidden` tinyint(1) NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_operation_log` (
    `id` bigint NOT NULL,
    `user_id` bigint NULL,
    `user_name` longtext NULL,
    `user_role` longtext NULL,
    `target_id` bigint NOT NULL,
    `target_sn` longtext NULL,
    `target_type` longtext NULL,
    `content` longtext NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_page` (
    `id` bigint NOT NULL,
    `label` longtext NULL,
    `code` longtext NULL,
    `setting` longtext NULL,
    `layout_id` bigint NULL,
    `status` int NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_page_layout` (
    `id` bigint NOT NULL,
    `label` longtext NULL,
    `layout` longtext NULL,
    `status` int NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_page_widget` (
    `id` bigint NOT NULL,
    `sys_page_id` bigint NOT NULL,
    `status` int NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_permission` (
    `id` bigint NOT NULL,
    `name` longtext NULL,
    `title` longtext NULL,
    `type` int NOT NULL,
    `is_hidden` tinyint(1) NOT NULL,
    `is_system` tinyint(1) NOT NULL,
    `module` longtext NULL,
    `status` int NOT NULL,
    `parent_id` bigint NULL,
    `sort_index` int NOT NULL,
    `remark` longtext NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_province` (
    `id` bigint NOT NULL,
    `code` longtext NULL,
    `name` longtext NULL,
    `status` int NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_role` (
    `id` bigint NOT NULL,
    `name` longtext NULL,
    `code` longtext NULL,
    `permission` longtext NULL,
    `is_enabled` tinyint(1) NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_setting` (
    `id` bigint NOT NULL,
    `key` longtext NULL,
    `value` longtext NULL,
    `label` longtext NULL,
    `description` longtext NULL,
    `is_front` tinyint(1) NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_shipping_company` (
    `id` bigint NOT NULL,
    `name` longtext NULL,
    `is_enabled` tinyint(1) NOT NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_svg_icon` (
    `id` bigint NOT NULL,
    `name` longtext NULL,
    `remark` longtext NULL,
    `data` longtext NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_user` (
    `id` bigint NOT NULL,
    `name` longtext NULL,
    `password` longtext NULL,
    `salt` longtext NULL,
    `real_name` longtext NULL,
    `nick_name` longtext NULL,
    `phone` longtext NULL,
    `avatar` longtext NULL,
    `status` int NOT NULL,
    `city_id` longtext NULL,
    `role_id` bigint NULL,
    `remark` longtext NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `sys_user_message` (
    `id` bigint NOT NULL,
    `to_user_id` bigint NOT NULL,
    `from_user_id` bigint NOT NULL,
    `title` longtext NULL,
    `content` longtext NULL,
    `is_read` tinyint(1) NOT NULL,
    `read_at` datetime(6) NULL,
    `created_at` datetime(6) NOT NULL,
    PRIMARY KEY (`id`)
);

CREATE TABLE IF NOT EXISTS `hilo_generator` (
    `name` varchar(100) NOT NULL,
    `value` bigint NOT NULL,
    PRIMARY KEY (`name`)
);

-- Role 1 may do everything; user 1 is "admin" with password "admin123" (salted SHA-256).
INSERT IGNORE INTO `sys_role` (`id`, `name`, `code`, `permission`, `is_enabled`, `created_at`)
VALUES (1, '管理员', 'admin', '*', 1, NOW());
INSERT IGNORE INTO `sys_user` (`id`, `name`, `password`, `salt`, `real_name`, `status`, `role_id`, `created_at`)
VALUES (1, 'admin', '39e03f06678fac0c3a2b1b647d1d0d4e876e36bb352fecfdfb1e63a1f4d30bc4', 'sysseedsalt', '管理员', 0, 1, NOW());
-- Generated ids of users and roles start after the seed's.
INSERT IGNORE INTO `hilo_generator` (`name`, `value`) VALUES ('SysUser', 1), ('SysRole', 1);
