-- FenteRix 数据库结构，每次启动执行
CREATE TABLE IF NOT EXISTS usermng (
    ID INTEGER PRIMARY KEY,
    登录名 TEXT NOT NULL UNIQUE,
    姓名 TEXT NOT NULL DEFAULT '',
    密码 TEXT NOT NULL DEFAULT '',
    单位名称 TEXT NOT NULL DEFAULT '',
    单位代码 TEXT NOT NULL DEFAULT '',
    联系电话 TEXT NOT NULL DEFAULT '',
    密级 INTEGER NOT NULL DEFAULT 0,
    角色 TEXT NOT NULL DEFAULT '',
    快捷菜单 TEXT NOT NULL DEFAULT '',
    onetimecode TEXT
);

CREATE TABLE IF NOT EXISTS mainMenu (
    ID INTEGER PRIMARY KEY,
    GUID TEXT NOT NULL UNIQUE,
    Father_GUID TEXT NOT NULL DEFAULT '0',
    说明 TEXT NOT NULL DEFAULT '',
    url TEXT NOT NULL DEFAULT '',
    image TEXT NOT NULL DEFAULT '',
    enabled INTEGER NOT NULL DEFAULT 1,
    系统 TEXT NOT NULL DEFAULT '',
    SerNum INTEGER NOT NULL DEFAULT 0,
    FunctionCode INTEGER,
    FunctionSysCode TEXT NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS SystemSet (
    ID INTEGER PRIMARY KEY,
    名称 TEXT NOT NULL,
    value TEXT NOT NULL DEFAULT '',
    类型 TEXT NOT NULL,
    UNIQUE (名称, 类型)
);

CREATE TABLE IF NOT EXISTS SysLog (
    ID INTEGER PRIMARY KEY,
    用户 TEXT,
    IP TEXT,
    类型 TEXT,
    内容 TEXT,
    备注 TEXT,
    时间 TEXT
);

CREATE TABLE IF NOT EXISTS VAllSysEventLog (
    ID INTEGER PRIMARY KEY,
    类型 TEXT,
    任务类别 TEXT,
    来源 TEXT,
    用户 TEXT,
    IP TEXT,
    时间 TEXT
);

CREATE TABLE IF NOT EXISTS YJsetting (
    ID INTEGER PRIMARY KEY,
    guid TEXT,
    minrl TEXT,
    smtp TEXT,
    username TEXT,
    password TEXT,
    admin TEXT
);

CREATE TABLE IF NOT EXISTS EvraroMapDirectory (
    ID INTEGER PRIMARY KEY,
    Guid TEXT NOT NULL UNIQUE,
    BH TEXT NOT NULL,
    VersionID TEXT NOT NULL DEFAULT '',
    Content TEXT NOT NULL DEFAULT ''
);

-- 三员账户，初始密码 Fx@123456
INSERT OR IGNORE INTO usermng (登录名, 姓名, 密码, 单位名称) VALUES
    ('admin', '系统管理员', '11C0AEB88BB335FBBE69C1658AC423F7', '系统管理'),
    ('secadmin', '安全保密管理员', '11C0AEB88BB335FBBE69C1658AC423F7', '系统管理'),
    ('audadmin', '安全审计员', '11C0AEB88BB335FBBE69C1658AC423F7', '系统管理');

INSERT OR IGNORE INTO SystemSet (名称, value, 类型) VALUES
    ('禁止账户密码登录', '否', 'Main'),
    ('登录页面区分', '否', 'Main'),
    ('密码策略', '默认', 'Main'),
    ('初始密码', 'Fx@123456', 'Main'),
    ('密级过滤', '0', 'Main'),
    ('FONTSPACE', '12', 'Print'),
    ('FONTROWSPACE', '20', 'Print');
