-- 测试数据：每次运行前清空并重建
TRUNCATE ZL_wxMsg, ZL_Node, ZL_Model, ZL_CommonModel, ZL_C_Article, ZL_C_Photo RESTART IDENTITY;
-- 位置测试用的模型内容表
DROP TABLE IF EXISTS ZL_C_Shop;
CREATE TABLE ZL_C_Shop (ID serial PRIMARY KEY, synopsis text, Pic varchar(255), Address varchar(255));

INSERT INTO ZL_Node (NodeID, ParentID, NodeName, NodePicUrl, Meta_Description, ContentModel) VALUES
 (1, 0, '新闻中心', '', '', '1,'), (2, 1, '本地新闻', '', '南昌本地新闻', '1,'),
 (3, 1, '图片欣赏', 'node3.jpg', '', '2,'), (4, 0, '商家', '', '', '3,');
INSERT INTO ZL_Model (ModelID, TableName) VALUES (1, 'ZL_C_Article'), (2, 'ZL_C_Photo'), (3, 'ZL_C_Shop');
INSERT INTO ZL_C_Article (synopsis, Pic) VALUES ('夜景灯光秀', 'twg.jpg'), ('喷泉每晚开放', ''), ('草稿', '');
INSERT INTO ZL_C_Photo (synopsis, PhotoUrlThum) VALUES ('八一广场航拍', 'bayi_s.jpg');
INSERT INTO ZL_C_Shop (synopsis, Pic, Address) VALUES ('老字号', '', '江西省|南昌市东湖区');
INSERT INTO ZL_CommonModel (ItemID, NodeID, FirstNodeID, TableName, Title, Status, CreateTime) VALUES
 (1, 2, 1, 'ZL_C_Article', '滕王阁夜景开放', 99, '2026-12-01'), (2, 2, 1, 'ZL_C_Article', '秋水广场音乐喷泉', 99, '2026-12-02'),
 (3, 2, 1, 'ZL_C_Article', '滕王阁草稿', 0, '2026-12-03'), (1, 3, 1, 'ZL_C_Photo', '八一广场', 99, '2026-12-01'),
 (1, 4, 4, 'ZL_C_Shop', '瓦罐汤馆', 99, '2026-12-01');

INSERT INTO ZL_wxMsg (GetType, Keys, Type, Title, Content, MsgType, ObjUrl, LinkUrl) VALUES
 ('text', '新闻', 1, 'NodeID', '1', '', '', ''), ('text', '文章', 1, 'Artice', '1', '', '', ''),
 ('text', '图片', 1, 'Photo', '1', '', '', ''), ('text', '联系', 1, 'Tel', '', '', '', ''),
 ('text', '微站', 1, 'SmallSite', '1', '', '', ''),
 ('text', '活动', 3, '冬季音乐节', '周末开演', 'news', 'music.jpg', 'http://127.0.0.1:8089/music'),
 ('text', '活动', 3, '元旦灯会', '灯会开幕', 'news', '', 'http://127.0.0.1:8089/lantern'),
 ('text', '优惠', 3, '优惠', '', 'text', '', ''),
 ('text', '帮助', 0, '', '回复“文章”查看最新文章', 'text', '', ''),
 ('text', '关于', 0, '关于我们', '本站简介', 'news', 'about.jpg', 'http://127.0.0.1:8089/about'),
 ('location', 'Address', 1, 'LBS', '4', '', '', '');
