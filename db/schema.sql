-- 微信接口读取的表与列(PostgreSQL)，已存在的表不动
CREATE TABLE IF NOT EXISTS ZL_CommonModel (
    GeneralID serial PRIMARY KEY,
    ItemID int,
    NodeID int,
    FirstNodeID int,
    TableName varchar(50),
    Title varchar(255),
    Status int,
    CreateTime timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS ZL_C_Article (
    ID serial PRIMARY KEY,
    synopsis text,
    Pic varchar(255)
);
CREATE TABLE IF NOT EXISTS ZL_C_Photo (
    ID serial PRIMARY KEY,
    synopsis text,
    PhotoUrlThum varchar(255)
);
CREATE TABLE IF NOT EXISTS ZL_Node (
    NodeID serial PRIMARY KEY,
    ParentID int,
    NodeName varchar(255),
    NodePicUrl varchar(255),
    Meta_Description text,
    ContentModel varchar(255)
);
CREATE TABLE IF NOT EXISTS ZL_Model (
    ModelID serial PRIMARY KEY,
    TableName varchar(50)
);
-- 回复规则：GetType消息类型，Keys关键字，Type规则类型(0自定义回复，1功能绑定，3关键字图文)
CREATE TABLE IF NOT EXISTS ZL_wxMsg (
    ID serial PRIMARY KEY,
    GetType varchar(50),
    Keys varchar(255),
    Type int,
    Title varchar(255),
    Content text,
    MsgType varchar(50),
    ObjUrl varchar(255),
    LinkUrl varchar(255)
);
